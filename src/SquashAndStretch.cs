/*
 * Scales the object each frame by how fast it moves along its own up axis. That speed feeds two
 * wobble curves, and the scale eases toward the result by stiffness. SetWarmup zeroes a factor
 * that recovers toward 1 at 2.5 per second, softening the effect just after it is called. While
 * disabled the scale is forced to one, and Enable resets the previous position so the first frame
 * sees no jump.
 */
using UnityEngine;
public class SquashAndStretch : UpdateManagedBehaviour, ITickable, ISetuppable, IUpdateManaged
{
	public AnimationCurve lengthWobble;

	public AnimationCurve thicknessWobble;

	public float squashMaxSpeed = 6f;
	public float stiffness = 20f;

	private const float WARMUP_SPEED = 2.5f;

	private Vector3 _previousPosition;

	private Transform _transform;

	private bool _disabled;
        private float _warmup = 1f;

	public void Setup()
	{
		_transform = base.transform;
		_previousPosition = _transform.position;
	}

	protected override void Destroy()
	{
	}

	public void Tick()
	{
		if (_disabled)
		{
			_transform.localScale = Vector3.one;
		}
		else
		{
			// Converting to Vector2 drops z, so only x and y motion counts.
			Vector2 movement = _transform.position - _previousPosition;
			_warmup = Mathf.Lerp(_warmup, 1f, Time.deltaTime * WARMUP_SPEED);
			float alongUp = Vector3.Dot(movement.normalized, _transform.up) * _warmup;
			// t is speed over squashMaxSpeed, signed by direction along up; for example, 3 units/s
			// straight up with max 6 gives 0.5, and the curves are then sampled at 0.75. A zero
			// deltaTime yields 0 instead of dividing.
			float t = Time.deltaTime > 0f ? Mathf.Abs(movement.magnitude / Time.deltaTime) / squashMaxSpeed * alongUp : 0f;
			float thickness = 1f + thicknessWobble.Evaluate(0.5f + t / 2f);
			float length = 1f + lengthWobble.Evaluate(0.5f + t / 2f);
			Vector3 targetScale = new Vector3(thickness, length, thickness);
			_transform.localScale = Vector3.Lerp(_transform.localScale, targetScale, Time.deltaTime * stiffness);
			_previousPosition = _transform.position;
		}
	}

	public void Disable()
	{
		_disabled = true;
	}

	public void Enable()
	{
		_disabled = false;
		_previousPosition = _transform.position;
	}

	public void SetWarmup()
	{
		_warmup = 0f;
	}
}
