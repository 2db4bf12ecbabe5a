/*
 * Hashes the eye animator's state names once, when the class is first used, so callers pass and
 * compare ints instead of hashing strings each time. A hash only matches a state whose name is
 * spelled exactly as here.
 */
using UnityEngine;

/// <summary>
/// The eye animator's states, as hashes for AnimateID and state checks.
/// </summary>
public static class EyeAnimations
{
	/// <summary>
	/// The hash comes from the name alone, so renaming a state in the controller leaves its field
	/// matching no state, with no error raised.
	/// </summary>
	public static readonly int eyeBlinkAnimID = Animator.StringToHash("EyeBlink");

	public static readonly int eyeDoubleBlinkAnimID = Animator.StringToHash("EyeDoubleBlink");

	public static readonly int eyeEyeLookLeftID = Animator.StringToHash("EyeLookLeft");

	public static readonly int eyeEyeLookRightID = Animator.StringToHash("EyeLookRight");

	public static readonly int eyeEyeReactAngryID = Animator.StringToHash("EyeReactAngry");

	public static readonly int eyeEyeReactHappyID = Animator.StringToHash("EyeReactHappy");

	public static readonly int eyeEyeReactSadID = Animator.StringToHash("EyeReactSad");

	public static readonly int eyeEyeReactSurpriseID = Animator.StringToHash("EyeReactSurprise");

	public static readonly int eyeEyeReactWoozyID = Animator.StringToHash("EyeReactWoozy");

	public static readonly int eyeHappyLoopAnimID = Animator.StringToHash("EyeHappyLoop");

	public static readonly int eyeLongBlinkAnimID = Animator.StringToHash("EyeLongBlink");

	public static readonly int eyeNeutralLoopAnimID = Animator.StringToHash("EyeNeutralLoop");

	public static readonly int eyeNeutralPoseAnimID = Animator.StringToHash("EyeNeutralPose");

	public static readonly int eyeSadLoopAnimID = Animator.StringToHash("EyeSadLoop");

	public static readonly int eyeSleepyLoopAnimID = Animator.StringToHash("EyeSleepyLoop");

	public static readonly int eyeSquintLoopAnimID = Animator.StringToHash("EyeSquintLoop");
}
