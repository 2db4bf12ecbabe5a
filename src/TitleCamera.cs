/*
 * Plays the title camera intro and cross-fades into the loop over the intro's own length.
 * IsIntroDone turns true after 80% of that length, for example 4 s into a 5 s clip.
 */
using System.Collections;
using UnityEngine;
public class TitleCamera : SingleBehaviour<TitleCamera>
{
	private Animation _anim;
	private bool _isIntroDone;
	public bool IsIntroDone
	{
		get
		{
			return _isIntroDone;
		}
	}
	private void Start()
	{
		_anim = GetComponent<Animation>();
		_isIntroDone = false;
		StartCoroutine(PlayIntro());
	}
	public void ShowLogo()
	{
		SingleBehaviour<Logo>.Instance.Show();
	}
	private IEnumerator PlayIntro()
	{
		float length = _anim.GetClip("TitleCameraIntro").length;
		_anim.Play("TitleCameraIntro");
		_anim.CrossFade("TitleCameraLoop", length);
		yield return new WaitForSeconds(length * 0.8f);
		_isIntroDone = true;
	}
}
