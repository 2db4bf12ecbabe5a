// Stand-in for the PlaygroundSplines library: a Bezier spline through its control points.
// Points 0, 3, 6... are the nodes the spline passes through; the two between each pair are
// their handles. Control points are in the spline's local space; positionOffset moves the whole
// spline in world space. UpdateSpline takes in moved points, transform and offset.
using UnityEngine;

namespace PlaygroundSplines
{
	public class PlaygroundSpline : MonoBehaviour
	{
		public Vector3[] controlPoints = new Vector3[0];

		public Vector3 positionOffset;

		private Vector3[] _worldPoints;

		public Vector3 GetControlPoint(int index)
		{
			return controlPoints[index];
		}

		public void SetControlPoint(int index, Vector3 point)
		{
			controlPoints[index] = point;
		}

		public void UpdateSpline()
		{
			_worldPoints = new Vector3[controlPoints.Length];
			for (int i = 0; i < controlPoints.Length; i++)
			{
				_worldPoints[i] = transform.TransformPoint(controlPoints[i]) + positionOffset;
			}
		}

		/// <summary>
		/// The world point at t from 0 (the first node) to 1 (the last).
		/// </summary>
		public Vector3 GetPoint(float t)
		{
			if (_worldPoints == null)
			{
				UpdateSpline();
			}
			int curves = (_worldPoints.Length - 1) / 3;
			if (curves <= 0)
			{
				return _worldPoints.Length > 0 ? _worldPoints[0] : transform.position + positionOffset;
			}
			t = Mathf.Clamp01(t) * curves;
			int curve = Mathf.Min((int)t, curves - 1);
			t -= curve;
			int i = curve * 3;
			float u = 1f - t;
			return u * u * u * _worldPoints[i] + 3f * u * u * t * _worldPoints[i + 1] + 3f * u * t * t * _worldPoints[i + 2] + t * t * t * _worldPoints[i + 3];
		}
	}
}
