/*
 * Draws blob-style shadows that follow target objects, reusing a pool of prefab instances.
 * DoShadowFor takes a Shadow from the pool, or builds one, fits it to the given size and adds it
 * to the active list. LateUpdate ticks each active shadow and moves it back to the pool once its
 * target is gone. OnRenderObject then draws every active shadow with a private copy of the
 * material. A Shadow can only be built while ShadowManager.Instance and its shadowPrefab are set.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowManager : SingleBehaviour<ShadowManager>
{
	public GameObject shadowPrefab;
	public Material shadowMaterial;

	List<Shadow> _activeShadows = new List<Shadow>();
	List<Shadow> _shadowPool = new List<Shadow>();

	void Start ()
	{
		// Prevent modifying the shared material.
		shadowMaterial = new Material (shadowMaterial);
	}

	void LateUpdate ()
	{
		// Walks backwards so that RemoveAt does not shift entries that are still to be visited.
		for (int i = _activeShadows.Count - 1; i >= 0; i--)
		{
			var currentShadow = _activeShadows[i];
			// Tick returns false once the target is null, and it has already hidden the shadow
			// object by then.
			if (!currentShadow.Tick ())
			{
				_shadowPool.Add (currentShadow);
				_activeShadows.RemoveAt (i);
			}
		}
	}

	void OnRenderObject ()
	{
		var camera = Camera.current;
		var target = Camera.main;
		// OnRenderObject runs once per rendering camera, so shadows are drawn only when the main
		// camera renders.
		if (camera == target)
		{
			for (int i = _activeShadows.Count - 1; i >= 0; i--)
			{
				_activeShadows[i].Render (shadowMaterial);
			}
		}
	}

	/// <summary>
	/// Returns null when no ShadowManager exists, so callers must check the result.
	/// </summary>
	public static Shadow DoShadowFor (GameObject go, Vector3 bounds)
	{
		var instance = ShadowManager.Instance;
		if (instance != null)
		{
			var newShadow = instance.GetShadow ();
			newShadow.Setup (go, bounds);
			instance._activeShadows.Add (newShadow);
			return newShadow;
		}

		return null;
	}

	Shadow GetShadow ()
	{
		Shadow newShadow;
		if (_shadowPool.Count > 0)
		{
			 // Taking the last entry keeps RemoveAt from shifting the rest of the list.
			 newShadow = _shadowPool[_shadowPool.Count - 1];
			_shadowPool.RemoveAt (_shadowPool.Count - 1);
		}
		else
		{
			newShadow = new Shadow ();
		}

		return newShadow;
	}

	public class Shadow
	{
		public GameObject target;
		public GameObject shadow;
		public Vector3 shadowOffset;

		ShadowManager _shadowManager;
		bool _isFreeing;
		Vector3 _lastActivePosition;
		Mesh _mesh;

		public Shadow ()
		{
			_shadowManager = ShadowManager.Instance;
			shadow = Object.Instantiate (_shadowManager.shadowPrefab);
			shadow.transform.parent = _shadowManager.transform;
			_mesh = shadow.GetComponent<MeshFilter> ().sharedMesh;
			shadow.gameObject.SetActive (false);
		}

		public void Setup (GameObject target, Vector3 scale)
		{
			shadow.gameObject.SetActive (true);
			this.target = target;
			_isFreeing = false;

			var boundsSize = _mesh.bounds.size;
			// The y scale and the downward offset share a value: scale (1,2,1) on a mesh sized
			// (2,1,2) gives localScale (0.5,4,0.5) and an offset of -4 in y.
			shadowOffset = Vector3.down * (scale.y / (boundsSize.y * .5f));
			shadow.transform.localScale = new Vector3
			(
				scale.x / boundsSize.x,
				scale.y / (boundsSize.y * .5f),
				scale.z / boundsSize.z
			);
		}

		public bool Tick ()
		{
			if (target == null)
			{
				shadow.gameObject.SetActive (false);
				return false;
			}

			var currentPosition = target.transform.position;
			shadow.transform.position = currentPosition;

			if (_isFreeing)
			{
				// Lerping from the current scale each frame with t equal to the distance moved
				// since Free divided by 2 shrinks the shadow faster the farther the target has
				// moved, and it reaches zero scale at 2 units.
				shadow.transform.localScale = Vector3.Lerp (
					shadow.transform.localScale,
					Vector3.zero,
					Vector3.Distance (currentPosition, _lastActivePosition) / 2f
				);
			}

			return true;
		}

		/// <summary>
		/// Clearing the target makes the next Tick return false, which moves this shadow back to
		/// the pool.
		/// </summary>
		public void Destroy ()
		{
			shadow.gameObject.SetActive (false);
			target = null;
		}

		public void Free ()
		{
			_lastActivePosition = shadow.transform.position;
			_isFreeing = true;
		}

		public void Render (Material mat)
		{
			var mtw = shadow.transform.localToWorldMatrix;
			// m13 is the matrix's y translation, so the offset shifts only the drawn mesh, not the
			// shadow's transform.
			mtw.m13 += shadowOffset.y;

			// DrawMeshNow uses whichever pass was set last, so the mesh is drawn twice, once with
			// each pass.
			mat.SetPass (0);
			Graphics.DrawMeshNow (_mesh, mtw, 0);

			mat.SetPass (1);
			Graphics.DrawMeshNow (_mesh, mtw, 0);
		}
	}
}
