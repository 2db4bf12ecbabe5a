/*
 * Makes one part of the logo react to a touch with animation clips. Logo asks
 * IsInterestedInTouchRay to find the part under a press, OnTouchStart claims the touch, and Tick
 * ends it on release. Ending plays the up clip and then queues the idle clip.
 */
using UnityEngine;
public class LogoInteractiveObject : MonoBehaviour
{
	public AnimationClip onTouchDownClip;
	public AnimationClip onTouchUpClip;
	public AnimationClip onTouchOutClip;
	public AnimationClip idleClip;
	public BoxCollider collider;
	private Bounds _touchBounds;
	private Vector3 _centerLocalPos;
	private STTouch _touch;
	private bool _isOn;
	private Animation _animation;
	public void Awake()
	{
		_animation = GetComponent<Animation>();
		// Bounds are captured once in world space, and the center is kept in the collider's local
		// space. The collider is then disabled, so hit tests use these bounds instead of physics.
		_touchBounds = collider.bounds;
		_centerLocalPos = collider.transform.InverseTransformPoint(_touchBounds.center);
		collider.enabled = false;
	}
	public bool IsInterestedInTouchRay(Ray r, bool ignoreIfHasTouch = false)
	{
		// Only the center follows the transform; the size stays as captured in Awake.
		_touchBounds.center = collider.transform.TransformPoint(_centerLocalPos);
		return (_touch == null || ignoreIfHasTouch) && _touchBounds.IntersectRay(r);
	}
	public void OnTouchStart(STTouch touch)
	{
		_touch = touch;
		_isOn = true;
		PlayAnimation(onTouchDownClip);
	}
	public void Tick()
	{
		if (_touch != null && _touch.State == STTouchState.Release)
		{
			OnTouchEnd();
		}
	}
	public void PlayIdle()
	{
		PlayAnimation(idleClip);
	}
	public void OnTouchUpdate()
	{
		Ray r = _touch.ToRay(Camera.main);
		bool isOn = IsInterestedInTouchRay(r, ignoreIfHasTouch: true);
		if (isOn != _isOn)
		{
			PlayAnimation((!isOn) ? onTouchOutClip : onTouchDownClip);
			_isOn = isOn;
		}
	}
	public void OnTouchEnd()
	{
		if (_isOn)
		{
			PlayAnimation(onTouchUpClip);
		}
		// Queued, so it follows the up clip when one was played.
		PlayAnimation(idleClip, crossFade: true, queued: true);
		_isOn = false;
		_touch = null;
	}
	private void PlayAnimation(AnimationClip clip, bool crossFade = true, bool queued = false)
	{
		if (!(clip == null))
		{
			if (crossFade)
			{
				if (queued)
				{
					_animation.CrossFadeQueued(clip.name, 0.3f);
				}
				else
				{
					_animation.CrossFade(clip.name, 0.3f);
				}
			}
			else if (queued)
			{
				_animation.PlayQueued(clip.name);
			}
			else
			{
				_animation.Play(clip.name);
			}
		}
	}
}
