/*
 * Rotates this object around z to show the next growth segment's progress, as x/y mapped onto
 * 0–360°. A coroutine waits 0.2 s before fetching the manager. It then refreshes on each interval,
 * but only while the object is horizontally out of view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PottedPlantMeter : MonoBehaviour
{
	private Transform trans;

	public float frequency = 0.5f;

	private Vector3 _originalEulerAngles;

	private PottedPlantManager _pottedPlantManager;


	void Start()
	{
		this.trans = base.transform;
		this._originalEulerAngles = this.trans.eulerAngles;
		base.StartCoroutine(this.CustomUpdate());
	}

	private IEnumerator CustomUpdate()
	{
		yield return new WaitForSeconds(0.2f);
		this._pottedPlantManager = GameManager.Instance.GetCurrentSceneController<LabController>().pottedPlantManager;
		this.UpdateInfo();
		while (true)
		{
			{
				Vector3 viewport = Camera.main.WorldToViewportPoint(this.trans.position);
				{
					// The 0.1 margin beyond the viewport edges means the rotation only changes off
					// screen.
					bool outOfView = viewport.x < -0.1 || viewport.x > 1.1;
					if (outOfView)
					{
						this.UpdateInfo();
					}
					yield return new WaitForSeconds(this.frequency);
				}
			}
		}
	}

	private void UpdateInfo()
	{
		Vector2 pottedPlantNextGrowingSegment = this._pottedPlantManager.GetPottedPlantNextGrowingSegment();
		// Example: x 3 and y 4 give 0.75, which becomes 270°. A zero or infinite y, or an infinite
		// x, gives 0.
		float progress = (pottedPlantNextGrowingSegment.y == 0f || float.IsInfinity(pottedPlantNextGrowingSegment.y) || float.IsInfinity(pottedPlantNextGrowingSegment.x)) ? 0f : (pottedPlantNextGrowingSegment.x / pottedPlantNextGrowingSegment.y);
		this.trans.eulerAngles = this._originalEulerAngles + Vector3.forward * Mathf.Lerp(0f, 360f, progress);
	}
}
