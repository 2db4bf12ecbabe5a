using UnityEngine;

/// <summary>
/// Blends one transform between its procedural pose (the original, what the code set before the
/// animators ran) and the pose the animators wrote, by a weight that a matching mask can lower.
/// </summary>
public class TransformWeight
{
	private Transform _transform;

	private CharacterMaskType _maskType;

	private Vector3 _originalPosition;

	private Quaternion _originalRotation;

	private Vector3 _prevPosition;

	private Quaternion _prevRotation;

	public TransformWeight(Transform transform, CharacterMaskType maskType = CharacterMaskType.None)
	{
		_transform = transform;
		_maskType = maskType;
		UpdateOriginals();
		TurnPrevToOriginal();
	}

	/// <summary>
	/// Weight 1 keeps the animated pose, 0 puts back the previous one. An active mask of this
	/// transform's type takes the transform out of the animation by its weight.
	/// </summary>
	public void Update(float weight, MaskWeightContainer[] maskWeights)
	{
		for (int i = 0; i < maskWeights.Length; i++)
		{
			if (maskWeights[i].type == _maskType)
			{
				weight *= 1f - maskWeights[i].currentWeight;
			}
		}
		_transform.localPosition = Vector3.Lerp(_prevPosition, _transform.localPosition, weight);
		_transform.localRotation = Quaternion.Slerp(_prevRotation, _transform.localRotation, weight);
		_prevPosition = _transform.localPosition;
		_prevRotation = _transform.localRotation;
	}

	public void UpdateOriginals()
	{
		_originalPosition = _transform.localPosition;
		_originalRotation = _transform.localRotation;
	}

	public void TurnPrevToOriginal()
	{
		_prevPosition = _originalPosition;
		_prevRotation = _originalRotation;
	}
}
