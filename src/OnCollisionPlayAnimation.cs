using UnityEngine;

/// <summary>
/// Plays its animation from the start when something hits its collider, or when asked.
/// </summary>
public class OnCollisionPlayAnimation : MonoBehaviour
{
	public Animation animationToPlay;

	public string clipName;

	private void OnCollisionEnter(Collision collision)
	{
		PlayAnimation();
	}

	public void PlayAnimation()
	{
		animationToPlay.Stop();
		animationToPlay.Play(clipName);
	}
}
