/*
 * Moves blobs along a spline by writing each blob's position and size into the target renderer's
 * material, one vector property per point. It only runs in play mode. Points are recycled: when
 * flowing is on, a finished point restarts once the next point in the ring has passed a random
 * spacing. Its size and speed are taken from the current speed.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class FlowPivot : MonoBehaviour
{
	class FlowPoint
	{
		public int propertyId;
		public float time = 0;
		public float size = 0;
		public float speed;

		public FlowPoint(int id)
		{
			propertyId = id;
		}
	}

	public float time = 0;
	public Transform targetTrans;
	public int flowPoints = 2;
	public PlaygroundSplines.PlaygroundSpline spline;
	public float speed = 1;
	public bool isFlowing = false;

	public AnimationCurve speedCurve;
	public AnimationCurve speedToSizeCurve;

	private Material _material;
	private float _nextWaterSpawn;
	private FlowPoint[] _flowPoints;

	void Start()
	{
		if(Application.isPlaying)
		{
			_material = targetTrans.GetComponent<Renderer>().material;
			_flowPoints = new FlowPoint[flowPoints];
			for(int i = 0; i < _flowPoints.Length; i++)
			{
				// Points start at time 1, already finished, so each waits for the flowing logic to
				// respawn it.
				_flowPoints[i] = new FlowPoint(Shader.PropertyToID("_DeformLocalPos" + i));
				_flowPoints[i].time = 1;
			}
		}
	}

	void Update()
	{
		if(Application.isPlaying)
		{
			PlayingUpdate();
		}
	}

	public void PlayingUpdate()
	{
		for(int i = 0; i < _flowPoints.Length; i++)
		{
			FlowPoint fp = _flowPoints[i];

			Vector3 pos;
			if(fp.time < 1)
			{
				pos = targetTrans.InverseTransformPoint(spline.GetPoint(fp.time));
				fp.time += Time.deltaTime * UnityEngine.Random.Range(0.8f, 1.2f) * speedCurve.Evaluate(fp.speed);
				// Clamped so a point lands exactly on 1 and counts as finished.
				fp.time = Mathf.Min(1f, fp.time);
			}
			else
			{
				pos = Vector3.up * 42;

				if(isFlowing)
				{
					FlowPoint nextFp = _flowPoints[(i + 1) % (flowPoints)];
					if(nextFp.time > _nextWaterSpawn)
					{
						fp.time = 0;
						fp.size = speedToSizeCurve.Evaluate(speed) * UnityEngine.Random.Range(0.8f, 1.1f);
						fp.speed = speed;
						_nextWaterSpawn = UnityEngine.Random.Range(0.4f, 0.6f) * Mathf.Lerp(1f, 0.7f, speed);
					}
				}
			}
			// A shared sine wobble of up to ±0.2 is added to every point's size.
			float sinSize = Mathf.Sin(Time.time * 2) * 0.2f;
			Vector4 posAndSize = new Vector4(pos.x, pos.y, pos.z, fp.size + sinSize);
			_material.SetVector(fp.propertyId, posAndSize);
		}
	}
}
