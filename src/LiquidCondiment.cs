/*
 * Animates a liquid shader from how the object moves. Each Tick eases the object toward its held
 * or resting local position and tips it back upright. It measures a slosh magnitude from XY
 * movement and from the change in tilt, then smooths and clamps that magnitude. Finally it
 * advances a shader timer faster as the magnitude grows. SetHeld picks the position the object
 * eases toward, and SetMagnitude seeds the value that the smoothing starts from.
 */
using UnityEngine;

public class LiquidCondiment : UpdateManagedBehaviour, ISetuppable, ITickable
{
	private Transform _transform;
	
	public float minSpeed = 6, maxSpeed = 12;
	public float movementMagnitudeModifier = 0.4f;
	public float directionMagnitudeModifier = 2f;
	public float maxMagnitude = 0.6f;
	
	public Vector3 heldPosition;
	public Vector3 nonHeldPosition;
	
	private int _magnitudeParam, _timerParam;
	
	private float _timer;
	
	private float _prevMagnitude;
	
	private Vector2 _prevPosition, _prevUp;

	private Renderer _renderer;
	
	private bool _isHeld;
	
	public void Setup()
	{
		_transform = transform;
		_renderer = GetComponent<Renderer>();
		
		if(!_renderer) {
			// Falls back to a child renderer, including inactive ones, when the object has none of
			// its own.
			_renderer = GetComponentInChildren<Renderer>(true);
		}
		
		_magnitudeParam = Shader.PropertyToID("_Magnitude");
		_timerParam = Shader.PropertyToID("_Timer");
	}

	protected override void Destroy() {
	}

	public void Tick()
	{
		_transform.localPosition = Vector3.Lerp(_transform.localPosition, _isHeld ? heldPosition : nonHeldPosition, Time.deltaTime*8f);
	
		var positionDiff = (Vector2)_transform.position - _prevPosition;
		
		// Tips the object back toward world up, so a tilt produces a brief slosh that then fades.
		_transform.up = Vector3.Slerp(_transform.up, Vector3.up, Time.deltaTime*5f);
		
		// Movement adds in proportion to distance. Tilt adds 1 minus the dot of the XY up vectors:
		// 0 when unchanged, and about 1 for a 90-degree turn.
		var magnitude = 
			positionDiff.magnitude*movementMagnitudeModifier 
			+ Mathf.Abs(1f - Vector2.Dot(_transform.up, _prevUp))*directionMagnitudeModifier;
		
		const float rapidlyInDirectionModifier = 10f, rapidlyOutDirectionModifier = 3f;
		float magnitudeModifier = magnitude > _prevMagnitude ? rapidlyInDirectionModifier : rapidlyOutDirectionModifier;
		
		// The value rises fast and falls slowly. At 0.02 s a rise uses factor 0.2, so a previous
		// value of 0.1 with a raw value of 0.5 gives 0.18.
		magnitude = Mathf.Clamp(Mathf.Lerp(_prevMagnitude, magnitude, Time.deltaTime*magnitudeModifier), 0f, maxMagnitude);
		_prevMagnitude = magnitude;
		
		_prevPosition = _transform.position;
		_prevUp = _transform.up;
		
		// The timer speed scales from minSpeed at zero magnitude to maxSpeed at maxMagnitude.
		_timer += Time.deltaTime * Mathf.Lerp(minSpeed, maxSpeed, magnitude/maxMagnitude);
		
		_renderer.material.SetFloat(_timerParam, _timer);
		_renderer.material.SetFloat(_magnitudeParam, magnitude);
	}
	
	public void SetMagnitude(float magnitude)
	{
		// The next Tick eases from this value instead of from the measured one.
		_prevMagnitude = magnitude;
	}
	
	public void SetHeld(bool held)
	{
		_isHeld = held;
	}
}
