/*
 * Draws a chart line along a spline and animates its reveal with a moving arrow. Setup must run
 * first; it grabs the LineRenderer, its material instance, the shader property IDs and the appear
 * curve's length. SetPositionsFromSpline samples the spline into line points, stores each point's
 * normalised arc length and restarts the timer. Each Tick while active calls UpdateProgress, which
 * evaluates the appear curve, puts the arrow at the head and turns it along the line. It then
 * passes the progress and a scrolling tiling to the material. Retain and Unretain keep a count for
 * pooled reuse.
 */
using PlaygroundSplines;
using UnityEngine;

public class ChartLine : UpdateManagedBehaviour, ISetuppable, IReusable, IUpdateManaged {
	protected override void Destroy() {
		// The material copy made in Setup goes with the line.
		Destroy(this._evolutionLineMaterial);
	}

	public void Setup() {
		this.lineRenderer = base.GetComponent<LineRenderer>();
		// Reading .material gives this renderer its own material instance, which is why Destroy
		// destroys it.
		this._evolutionLineMaterial = this.lineRenderer.material;
		this._tilingAndOffsetID = Shader.PropertyToID("_TilingAndOffset");
		this._renderValID = Shader.PropertyToID("_RenderVal");
		this._duration = SingleBehaviour<AnimationCurveManager>.Instance.chartLineAppearCurve.Duration();
	}

	public void SetPositionsFromSpline(PlaygroundSpline spline) {
		float maxProgress = 0.99f;
		// Here 0.99 / 0.1 = 9.9 rounds up to 10, plus 1 gives 11 points: ten at t = 0 to 0.9 from
		// the loop and one at 0.99.
		int pointCount = Mathf.CeilToInt(maxProgress / ChartLine.STEP_SIZE) + 1;
		Vector3[] positions = new Vector3[pointCount];
		float[] distances = new float[pointCount];
		int index = 0;
		float totalDistance = 0f;
		Vector3 point = Vector3.zero;
		Vector3 previousPoint = Vector3.zero;
		for (float t = 0f; t < maxProgress; t += ChartLine.STEP_SIZE) {
			point = spline.GetPoint(t);
			positions[index] = point;
			if (index != 0) {
				totalDistance += (point - previousPoint).magnitude;
			}
			distances[index] = totalDistance;
			index++;
			previousPoint = point;
		}
		point = spline.GetPoint(maxProgress);
		positions[index] = point;
		totalDistance += (point - previousPoint).magnitude;
		distances[index] = totalDistance;
		for (int i = 0; i < pointCount; i++) {
			// Turns the cumulative lengths into fractions from 0 at the first point to 1 at the
			// last.
			distances[i] /= totalDistance;
		}
		this._distanceAtPosition = distances;
		this._totalDistance = totalDistance;
		this.lineRenderer.numPositions = positions.Length;
		this.lineRenderer.SetPositions(positions);
		this._startTime = Time.time;
		this.UpdateProgress();
	}

	/// <summary>
	/// Scans for the first sample whose fraction reaches progress and interpolates from the sample
	/// before it. For example, fractions 0, 0.1, 0.25 and progress 0.2 give indices 1 and 2 with t
	/// = 0.1 / 0.15 ≈ 0.67. A progress of 0 returns the first point.
	/// </summary>
	Vector3 PositionAtProgress(float progress) {
		int upperIndex = 0;
		int lowerIndex = 0;
		float t = 0f;
		for (int i = 0; i < this._distanceAtPosition.Length; i++) {
			float distance = this._distanceAtPosition[i];
			if (distance >= progress) {
				upperIndex = i;
				lowerIndex = Mathf.Max(0, i - 1);
				if (lowerIndex == upperIndex) {
					t = 0f;
				} else {
					t = (progress - this._distanceAtPosition[lowerIndex]) / (this._distanceAtPosition[upperIndex] - this._distanceAtPosition[lowerIndex]);
				}
				break;
			}
		}
		return Vector3.Lerp(this.lineRenderer.GetPosition(lowerIndex), this.lineRenderer.GetPosition(upperIndex), t);
	}

	void UpdateProgress() {
		float elapsed = Mathf.Min(Time.time - this._startTime, this._duration);
		float progress = Mathf.Lerp(0f, 1f, SingleBehaviour<AnimationCurveManager>.Instance.chartLineAppearCurve.Evaluate(elapsed));
		bool isAtStart = progress == 0f;
		// The trail point sits 0.1 behind the head. At exactly 0 it is taken 0.1 ahead instead,
		// and the direction below is flipped, so the arrow still faces along the line.
		float trailProgress = Mathf.Max(0f, (!isAtStart) ? (progress - 0.1f) : (progress + 0.1f));
		Vector3 trailPosition = this.PositionAtProgress(trailProgress);
		Vector3 headPosition = this.PositionAtProgress(progress);
		// Looks along the line with +z as up, then adds a fixed -45° roll about z.
		Quaternion arrowRotation = Quaternion.Euler(0f, 0f, -45f) * Quaternion.LookRotation((!isAtStart) ? (trailPosition - headPosition) : (headPosition - trailPosition), Vector3.forward);
		this.arrow.transform.position = headPosition + Vector3.back * 1f;
		this.arrow.transform.rotation = arrowRotation;
		this.UpdateMaterials(progress);
	}

	void UpdateMaterials(float progress) {
		if (this._evolutionLineMaterial == null) {
			return;
		}
		// X tiling grows with line length to keep texture density even, and the offset -Time.time
		// % 1 scrolls it continuously.
		Vector4 tilingAndOffset = new Vector4(this._totalDistance * 1.6f, 1f, -Time.time % 1f, 0f);
		this._evolutionLineMaterial.SetFloat(this._renderValID, progress);
		this._evolutionLineMaterial.SetVector(this._tilingAndOffsetID, tilingAndOffset);
	}

	public void Tick() {
		// An inactive line, for example after PrepareForRecycle, does not animate.
		if (!base.gameObject.activeInHierarchy) {
			return;
		}
		this.UpdateProgress();
	}

	public void PrepareForRecycle() {
		base.gameObject.SetActive(false);
	}

	public void Unretain() {
		this._retainCount--;
	}

	public void Retain() {
		this._retainCount++;
	}

	public int GetRetainCount() {
		return this._retainCount;
	}

	public LineRenderer lineRenderer;

	public GameObject arrow;

	Material _evolutionLineMaterial;

	int _retainCount;

	const float STEP_SIZE = 0.1f;

	float _startTime;

	float _duration;

	float[] _distanceAtPosition;

	float _totalDistance;

	int _tilingAndOffsetID;

	int _renderValID;
}
