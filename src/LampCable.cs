/*
 * Makes a chain of transforms trail a root point like a hanging cable. Setup records each node's
 * local offset from the node before it. Tick eases every node after the first toward its
 * predecessor plus that offset. The first node is moved from outside through SetRootPosition,
 * which the lamp does each physics step.
 */
using UnityEngine;
using System;

public class LampCable : UpdateManagedBehaviour, ITickable, ISetuppable
{
	[Serializable]
	public class CableData
	{
		public Transform transform;
		[NonSerialized]
		public Vector3 offset;
		public float speed = 5;
	}
	
	public CableData[] cableDataCollection;
	
	protected override void Destroy() {
	}
	
	public Vector3 GetRootPosition()
	{
		return cableDataCollection[0].transform.position;
	}
	
	public void SetRootPosition(Vector3 position)
	{
		cableDataCollection[0].transform.position = position;
	}

	public void Setup()
	{
		if(cableDataCollection.Length == 0)
		{
			Debug.LogError("Cable data collection is empty, that won't work");
		}
		
		for(int i = 1; i < cableDataCollection.Length; i++)
		{
			var data = cableDataCollection[i];
			var prev = cableDataCollection[i - 1];
			
			// The rest offsets are taken in local space at setup, so the chain keeps this initial
			// shape when it settles.
			data.offset = data.transform.localPosition - prev.transform.localPosition;
		}
	}
	
	public void Tick()
	{
		for(int i = 1; i < cableDataCollection.Length; i++)
		{
			var data = cableDataCollection[i];
			var prev = cableDataCollection[i - 1];
			var targetPos = prev.transform.localPosition + data.offset;
			var diff = targetPos - data.transform.localPosition;
			
			// Each node closes a share of the gap per frame equal to speed times delta time. At
			// speed 5 and 0.02 s, that is 10%, so later nodes lag behind earlier ones.
			data.transform.localPosition += diff*data.speed*Time.deltaTime;
		}
	}
}
