/*
 * A pooled physics piece that falls until something eats it or it lands on the floor layer. It
 * then swaps to a destroyed or decay graphic, freezes, and deactivates itself after a timer.
 * Retain re-enables it for reuse. GetRetainCount reports 1 while the object is active and 0 once
 * Tick has deactivated it, so that deactivation is what frees the piece again.
 */
using System;
using UnityEngine;

public class NutrientPiece : UpdateManagedBehaviour, ITickable, ISetuppable, IReusable, IUpdateManaged
{
	[NonSerialized]
	public NutrientType type;
	public Color[] particleColors;
	public GameObject fallingGraphics;
	public GameObject destroyedGraphics;
	public GameObject decayGraphics;
	[HideInInspector]
	public bool waitingForDestroy;

	private Rigidbody _rigidbody;
	private Collider _collider;
	private int _floorLayer;

	public float decayTime = 4f;

	private float _destroyTimer = 1f;

	protected override void Destroy()
	{
	}

	public void Setup()
	{
		// Pieces start hidden and only appear once Retain calls Enable.
		base.gameObject.SetActive(false);
		_floorLayer = LayerMask.NameToLayer("Default");
	}

	private void Enable()
	{
		// Components are looked up on the first enable and cached for later reuses.
		if (!_rigidbody)
		{
			_rigidbody = GetComponent<Rigidbody>();
			_collider = GetComponent<Collider>();
		}
		fallingGraphics.SetActive(true);
		destroyedGraphics.SetActive(false);
		decayGraphics.SetActive(false);
		waitingForDestroy = false;
		base.gameObject.SetActive(true);
		_collider.enabled = true;
		// Clearing velocity and turning kinematic off undoes the frozen state left by WasEaten or
		// Decay, so a reused piece falls fresh.
		_rigidbody.velocity = Vector3.zero;
		_rigidbody.isKinematic = false;
	}

	public void Tick()
	{
		if (waitingForDestroy)
		{
			// The countdown runs only after WasEaten or Decay: an eaten piece vanishes after 1
			// second, and a decayed one after decayTime (4 by default).
			_destroyTimer -= Time.deltaTime;
			if (_destroyTimer < 0f)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	private void OnCollisionEnter(Collision col)
	{
		GameObject hitObject = col.gameObject;
		if (hitObject.layer == _floorLayer)
		{
			Decay();
		}
	}

	public Rigidbody GetRigidbody()
	{
		if (!_rigidbody)
		{
			_rigidbody = GetComponent<Rigidbody>();
		}
		return _rigidbody;
	}

	public void WasEaten()
	{
		fallingGraphics.SetActive(false);
		destroyedGraphics.SetActive(true);
		waitingForDestroy = true;
		_destroyTimer = 1f;
		// With the collider off and the body kinematic, the piece gets no further floor hits, so
		// Decay cannot also fire after it has been eaten.
		_collider.enabled = false;
		_rigidbody.isKinematic = true;
	}

	public void Decay()
	{
		fallingGraphics.SetActive(false);
		decayGraphics.SetActive(true);
		waitingForDestroy = true;
		_collider.enabled = false;
		_rigidbody.isKinematic = true;
		_destroyTimer = decayTime;
	}

	public void PrepareForRecycle()
	{
	}

	public void Unretain()
	{
	}

	public void Retain()
	{
		Enable();
	}

	public int GetRetainCount()
	{
		return (!base.gameObject.activeSelf) ? 0 : 1;
	}
}
