/*
 * Hashes each state name of the mouth animator once, when the class loads, into read-only ints, so
 * callers play and check states by id instead of hashing strings each time. The loop states and
 * the MouthReact states are stored alike. Some fields end in AnimID and others in ID, but every
 * field holds the same kind of hash.
 */
using UnityEngine;

/// <summary>
/// The mouth animator's states, as hashes for AnimateID and state checks.
/// </summary>
public static class MouthAnimations
{
	/// <summary>
	/// Animator.StringToHash must get the state's exact name. If a state is renamed in the
	/// animator, the id here matches nothing, and this gives no error.
	/// </summary>
	public static readonly int mouthAngryLoopAnimID = Animator.StringToHash("MouthAngryLoop");

	public static readonly int mouthHappyLoopAnimID = Animator.StringToHash("MouthHappyLoop");

	public static readonly int mouthNeutralLoopAnimID = Animator.StringToHash("MouthNeutralLoop");

	public static readonly int mouthReactDisgustAnimID = Animator.StringToHash("MouthReactDisgust");

	public static readonly int mouthReactDislikeID = Animator.StringToHash("MouthReactDislike");

	public static readonly int mouthReactHappyAnimID = Animator.StringToHash("MouthReactHappy");

	public static readonly int mouthReactLaughterAnimID = Animator.StringToHash("MouthReactLaughter");

	public static readonly int mouthReactNiceAaaID = Animator.StringToHash("MouthReactNiceAaa");

	public static readonly int mouthReactNiceMmmID = Animator.StringToHash("MouthReactNiceMmm");

	public static readonly int mouthReactNiceOooID = Animator.StringToHash("MouthReactNiceOoo");

	public static readonly int mouthReactPukeID = Animator.StringToHash("MouthReactPuke");

	public static readonly int mouthReactSadID = Animator.StringToHash("MouthReactSad");

	public static readonly int mouthReactScaredAnimID = Animator.StringToHash("MouthReactScared");

	public static readonly int mouthReactShockedAnimID = Animator.StringToHash("MouthReactShocked");

	public static readonly int mouthReactSurprisedAnimID = Animator.StringToHash("MouthReactSurprised");

	public static readonly int mouthReactTastyAnimID = Animator.StringToHash("MouthReactTasty");

	public static readonly int mouthReactWowAnimID = Animator.StringToHash("MouthReactWow");

	public static readonly int mouthReactYawnAnimID = Animator.StringToHash("MouthReactYawn");

	public static readonly int mouthSadLoopAnimID = Animator.StringToHash("MouthSadLoop");

	/// <summary>
	/// The two states that are not loops or reactions; their ids are used the same way.
	/// </summary>
	public static readonly int mouthSayNameAnimID = Animator.StringToHash("MouthSayName");

	public static readonly int mouthSpitID = Animator.StringToHash("MouthSpit");
}
