/*
 * Estimates a point's velocity each frame from how far its transform moved since the last frame,
 * with the start position captured in Start.
 */
using UnityEngine;

public class SeedRopePoint : MonoBehaviour
{
	public float mass;
	public bool pinned;
	
	public Vector3 velocity;
	
	public Vector3 prevPos;
	
	public void Start()
	{
		this.prevPos = this.transform.position;
	}
	
	public void Update()
	{
		var pos = this.transform.position;
		this.velocity = (pos - this.prevPos)/Time.deltaTime;
		this.prevPos = pos;
	}
}
