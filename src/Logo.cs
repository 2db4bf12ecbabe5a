/*
 * Drives the title logo. Show and Bump play its animations. Update switches all child
 * LogoInteractiveObjects to idle once the intro is no longer playing. The touch delegate sends
 * each press to the first child whose bounds the ray hits, then ticks every child so that releases
 * are handled.
 */
using System.Collections.Generic;
using UnityEngine;
public class Logo : SingleBehaviour<Logo>
{
	public Animation animation;
	private bool _isIdling;
	private const string _introAnim = "LogoIntro";
	private const string _bumpAnim = "LogoBump";
	private LogoInteractiveObject[] _interactiveObjects;
	public void Show()
	{
		animation.Play(_introAnim);
	}
	public void Bump()
	{
		animation.Play(_bumpAnim);
	}
	public void Start()
	{
		_interactiveObjects = GetComponentsInChildren<LogoInteractiveObject>();
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, int.MinValue);
	}
	public void Update()
	{
		// Checked only until idling starts. If Show has not started the intro by the first Update,
		// idling begins at once.
		if (!_isIdling && !animation.IsPlaying(_introAnim))
		{
			_isIdling = true;
			for (int i = 0; i < _interactiveObjects.Length; i++)
			{
				_interactiveObjects[i].PlayIdle();
			}
		}
	}
	private void OnTouch(List<STTouch> touches)
	{
		if (!_isIdling)
		{
			return;
		}
		for (int i = 0; i < touches.Count; i++)
		{
			STTouch touch = touches[i];
			if (!touch.Used && touch.State == STTouchState.Press)
			{
				LogoInteractiveObject logoInteractiveObject = TouchToInterestedObject(touch);
				if (logoInteractiveObject != null)
				{
					touch.Used = true;
					logoInteractiveObject.OnTouchStart(touch);
				}
			}
		}
		for (int j = 0; j < _interactiveObjects.Length; j++)
		{
			_interactiveObjects[j].Tick();
		}
	}
	private LogoInteractiveObject TouchToInterestedObject(STTouch touch)
	{
		// Returns the first child in hierarchy order that holds no touch of its own and whose
		// bounds the ray crosses.
		Ray ray = touch.ToRay(Camera.main);
		for (int i = 0; i < _interactiveObjects.Length; i++)
		{
			LogoInteractiveObject logoInteractiveObject = _interactiveObjects[i];
			if (logoInteractiveObject.IsInterestedInTouchRay(ray))
			{
				return logoInteractiveObject;
			}
		}
		return null;
	}
}
