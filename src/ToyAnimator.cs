/*
 * Plays the toy's appear animation through a state hash computed once when the component is
 * created.
 */
using UnityEngine;

public class ToyAnimator : UpdateManagedBehaviour, ISetuppable
{
	public Animator animator;
	
	private int _appearAnimationID = Animator.StringToHash("toy_appear_anim");


	public void Setup()
	{
	}


	protected override void Destroy()
	{
	}
	
	
	public void PlayAppearAnimation()
	{
		animator.Play(_appearAnimationID);
	}
}
