/*
 * Plays the cross-breed animation. After StartAnimation, Tick advances a timer that starts at
 * -animationDelay. It moves two bulges along splines A and B, spins the grinder, speeds up the
 * oscilloscope shader and, after doorOpenTime, swaps the lit door for the unlit one and swings it
 * open. Every Tick, even while idle, writes each bulge's position and y scale into that pipe's own
 * deform material. Setup must run first to build the bulge transforms, materials and property IDs,
 * and Destroy frees the materials.
 */
using System;
using PlaygroundSplines;
using UnityEngine;

public class CrossBreedMachine : UpdateManagedBehaviour, ISetuppable, ITickable, IUpdateManaged
{
	public CrossBreedLever lever;

	[Header("Grinder")]
	public Transform grinder;

	public AnimationCurve grinderSpeedCurve;

	[Header("Oscilloscope")]
	public Renderer[] oscilloscopeRenderers;

	private Material _oscilloscopeMaterial;

	private float _oscilloscopeSpeed;

	private float _oscilloscopeTime;

	private float _oscilloscopeOriginalFrequency;

	private int _timeID;

	private int _frequencyID;

	[Header("Door")]
	public Transform litDoor;

	public Transform unlitDoor;

	public AnimationCurve openingCurve;

	[Header("Pipe deform")]
	public Renderer[] deformRenderersA;

	public PlaygroundSpline splineA;

	public AnimationCurve splineAnimCurveA;

	public AnimationCurve shakeAnimCurveA;

	public AnimationCurve shakeAnimSizeCurveA;

	public Renderer[] deformRenderersB;

	public PlaygroundSpline splineB;

	public AnimationCurve splineAnimCurveB;

	public AnimationCurve shakeAnimCurveB;

	public AnimationCurve shakeAnimSizeCurveB;

	private Material _deformMaterialA;

	private Material _deformMaterialB;

	private int _bulgeProperty;

	private int _skewPosProperty;

	private int _skewProperty;

	private Transform _bulgeTransformA;

	private Transform _bulgeTransformB;

	private const string BULGE_PROPERTY_NAME = "_BulgePosition";

	private const string SKEW_POSITION_NAME = "_SkewPosition";

	private const string SKEW_PROPERTY_NAME = "_SkewForce";

	private bool _isAnimating;

	private float _animationTimer;

	public float animationDelay = 2f;

	public float animationTime = 5f;

	public float doorOpenTime = 4f;

	public void Setup()
	{
		// The bulge markers are new root objects, not children of the machine.
		_bulgeTransformA = new GameObject("deformA").transform;
		_bulgeTransformB = new GameObject("deformB").transform;
		_bulgeProperty = Shader.PropertyToID(BULGE_PROPERTY_NAME);
		_skewPosProperty = Shader.PropertyToID(SKEW_POSITION_NAME);
		_skewProperty = Shader.PropertyToID(SKEW_PROPERTY_NAME);
		// Each pipe gets its own material copy, so one bulge deforms only its own renderers.
		_deformMaterialA = UnityEngine.Object.Instantiate(SingleBehaviour<MaterialHub>.Instance.pipeDeformMaterial);
		for (int i = 0; i < deformRenderersA.Length; i++)
		{
			deformRenderersA[i].sharedMaterial = _deformMaterialA;
		}
		_deformMaterialB = UnityEngine.Object.Instantiate(SingleBehaviour<MaterialHub>.Instance.pipeDeformMaterial);
		for (int j = 0; j < deformRenderersB.Length; j++)
		{
			deformRenderersB[j].sharedMaterial = _deformMaterialB;
		}
		for (int k = 0; k < oscilloscopeRenderers.Length; k++)
		{
			Renderer renderer = oscilloscopeRenderers[k];
			// The first renderer's instance material is shared by all of them; at least one
			// oscilloscope renderer is needed, since its values are read below.
			if (_oscilloscopeMaterial == null)
			{
				_oscilloscopeMaterial = renderer.material;
			}
			renderer.sharedMaterial = _oscilloscopeMaterial;
		}
		_timeID = Shader.PropertyToID("_OscilloscopeTime");
		_frequencyID = Shader.PropertyToID("_Frequency");
		_oscilloscopeSpeed = _oscilloscopeMaterial.GetFloat("_Speed");
		_oscilloscopeOriginalFrequency = _oscilloscopeMaterial.GetFloat(_frequencyID);
	}

	public void Reset()
	{
		lever.Reset();
		_isAnimating = false;
	}

	public void Tick()
	{
		Vector4 bulge = _bulgeTransformA.position;
		Vector3 localScale = _bulgeTransformA.localScale;
		// w carries the bulge size, which is the y scale set in StartAnimation.
		bulge.w = localScale.y;
		_deformMaterialA.SetVector(_bulgeProperty, bulge);
		bulge = _bulgeTransformB.position;
		bulge.w = _bulgeTransformB.localScale.y;
		_deformMaterialB.SetVector(_bulgeProperty, bulge);
		if (!_isAnimating)
		{
			return;
		}
		_animationTimer += Time.deltaTime;
		// t is progress normalized by animationTime and stays negative during the delay; the curve
		// outputs are clamped to the spline's 0..1 range.
		float t = _animationTimer / animationTime;
		_bulgeTransformA.position = splineA.GetPoint(Mathf.Clamp01(splineAnimCurveA.Evaluate(t)));
		_bulgeTransformB.position = splineB.GetPoint(Mathf.Clamp01(splineAnimCurveB.Evaluate(t)));
		// The grinder curve is sampled in seconds rather than normalized time and gives degrees
		// per second.
		float grinderSpeed = grinderSpeedCurve.Evaluate(_animationTimer);
		grinder.Rotate(Vector3.forward * grinderSpeed * Time.deltaTime);
		// At grinder speed 0 the oscilloscope is unchanged; at 600 deg/s or more its time runs 20
		// times faster and its frequency is 10 times higher, because Lerp clamps above 600.
		_oscilloscopeTime += Time.deltaTime * _oscilloscopeSpeed * Mathf.Lerp(1f, 20f, grinderSpeed / 600f);
		_oscilloscopeMaterial.SetFloat(_timeID, _oscilloscopeTime);
		_oscilloscopeMaterial.SetFloat(_frequencyID, _oscilloscopeOriginalFrequency * Mathf.Lerp(1f, 10f, grinderSpeed / 600f));
		if (_animationTimer > doorOpenTime)
		{
			litDoor.gameObject.SetActive(false);
			unlitDoor.gameObject.SetActive(true);
			float doorTime = _animationTimer - doorOpenTime;
			// The door's x rotation comes from the opening curve, sampled in seconds since
			// doorOpenTime.
			unlitDoor.localEulerAngles = new Vector3(openingCurve.Evaluate(doorTime), 0f, -90f);
		}
		SetSkew(_deformMaterialA, Time.time * 10f + 0.7f, t, shakeAnimCurveA, shakeAnimSizeCurveA, _bulgeTransformA);
		SetSkew(_deformMaterialB, Time.time * 10f + 0.4f, t, shakeAnimCurveB, shakeAnimSizeCurveB, _bulgeTransformB);
	}

	private void SetSkew(Material mat, float timeValue, float t, AnimationCurve intensityCurve, AnimationCurve sizeCurve, Transform bulgeTransform)
	{
		float intensity = intensityCurve.Evaluate(t);
		// Each axis gets Perlin noise shifted to centre on zero; the different offsets keep the
		// axes uncorrelated.
		Vector3 noise = new Vector3(-0.5f + Mathf.PerlinNoise(timeValue, timeValue + 0.5f), -0.5f + Mathf.PerlinNoise(timeValue + 0.2f, timeValue + 0.7f), -0.5f + Mathf.PerlinNoise(timeValue - 0.2f, timeValue + 0.3f));
		Vector4 value = bulgeTransform.position;
		value.w = sizeCurve.Evaluate(t);
		mat.SetVector(_skewPosProperty, value);
		mat.SetVector(_skewProperty, noise * intensity);
	}

	public void StartAnimation(float charOneSize, float charTwoSize)
	{
		// Calls made while animating are ignored; only Reset clears the flag.
		if (!_isAnimating)
		{
			// A character size of 0 gives scale 1 and a size of 1 gives 1.7, clamped by Lerp.
			_bulgeTransformA.localScale = Vector3.one * Mathf.Lerp(1f, 1.7f, charOneSize);
			_bulgeTransformB.localScale = Vector3.one * Mathf.Lerp(1f, 1.7f, charTwoSize);
			litDoor.gameObject.SetActive(true);
			unlitDoor.gameObject.SetActive(false);
			_isAnimating = true;
			_animationTimer = 0f - animationDelay;
		}
	}

	protected override void Destroy()
	{
		UnityEngine.Object.Destroy(_deformMaterialA);
		UnityEngine.Object.Destroy(_deformMaterialB);
		UnityEngine.Object.Destroy(_oscilloscopeMaterial);
	}
}
