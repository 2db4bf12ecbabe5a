/*
 * Animated eye accessory that gives its eye and lid renderers their materials and turns a set of
 * look-at transforms toward a target. After the last real target, looking continues for one
 * second. Then the transforms blend back with the animation factor at 0, at half the look-at
 * speed.
 */
using UnityEngine;

public class EyeAccessory : AnimatedAccessory
{
	public LookAtTransform[] lookAtTransforms;
	public Renderer eyeLidRenderer;
	public Renderer scleraRenderer;
	public Renderer pupilRenderer;
	
	private float _lastLookAtTime;

	private Vector3 _lastLookAtPosition;

	public Transform animationRootTransform;
	
	public void Setup()
	{
		for(int i = 0; i < lookAtTransforms.Length; i++)
		{
			LookAtTransform trans = lookAtTransforms[i];
			// Limits movement to the local y and z axes; the x factor is zeroed before each
			// transform's Setup.
			trans.localMovementAxisFactor = new Vector3(0, 1, 1);
			trans.Setup();
		}
	}

	public override void SetMaterials(Material eyeMaterial, Material eyeLidMaterial)
	{
		if(eyeLidRenderer != null)
		{
			eyeLidRenderer.material = eyeLidMaterial;
		}
		if(scleraRenderer != null)
		{
			scleraRenderer.material = eyeMaterial;
		}
		if(pupilRenderer != null)
		{
			pupilRenderer.material = eyeLidMaterial;
		}
	}

	public void UpdateLookAtPosition(bool doLookAt, Vector3 lookAtPosition)
	{
		if(doLookAt)
		{
			_lastLookAtTime = Time.time;
			_lastLookAtPosition = lookAtPosition;
		}
		else if(Time.time - _lastLookAtTime < 1)
		{
			doLookAt = true;
		}
		float animFactor = doLookAt ? 1 : 0;
		float lookAtSpeed = Time.deltaTime * ((doLookAt) ? 0.1f : 0.05f);
		for(int i = 0; i < lookAtTransforms.Length; i++)
		{
			lookAtTransforms[i].LookAt(_lastLookAtPosition, animFactor, lookAtSpeed);
		}
	}
}
