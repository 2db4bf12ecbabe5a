using UnityEngine;

/// <summary>
/// A UiButton whose look changes along curves instead of easing: each axis of a curve gives the
/// progress (0 to 1, or beyond for a bounce) from the former scale to the new one over time.
/// Appearing and disappearing follow appearScaleCurve, pressing and letting go pressScaleCurve.
/// </summary>
public class UiAnimationCurveButton : UiButton
{
	public TranslationXYZAnimationCurves appearScaleCurve;
	public TranslationXYZAnimationCurves pressScaleCurve;
	private float _fromScale;
	private float _changeTime;

	protected override void SetScale(float scale, bool instant)
	{
		// Asked each frame while held: a change already under way goes on.
		if (!instant && scale == _targetScale)
		{
			return;
		}
		_fromScale = _scale;
		_changeTime = instant ? float.NegativeInfinity : Time.time;
		base.SetScale(scale, instant);
	}

	protected override void Update()
	{
		TranslationXYZAnimationCurves curve = _fromScale == 0f || _targetScale == 0f ? appearScaleCurve : pressScaleCurve;
		float time = Time.time - _changeTime;
		if (time >= curve.Duration())
		{
			_scale = _targetScale;
			transform.localScale = _orgScale * _scale;
			return;
		}
		Vector3 progress = curve.Evaluate(time);
		Vector3 scale = new Vector3(Mathf.LerpUnclamped(_fromScale, _targetScale, progress.x), Mathf.LerpUnclamped(_fromScale, _targetScale, progress.y), Mathf.LerpUnclamped(_fromScale, _targetScale, progress.z));
		_scale = scale.y;
		transform.localScale = Vector3.Scale(_orgScale, scale);
	}
}
