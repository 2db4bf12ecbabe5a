/*
 * Adds a second camera under a base camera that renders only the mask layer after it, so chosen
 * objects are drawn over a full-screen backdrop quad. The backdrop's alpha fades in on each
 * LateTick. Masked objects and their children are moved to the mask layer, and their original
 * layers are recorded. FadeOut reverses the fade, and once alpha falls below zero, Release
 * restores the layers and destroys the camera object, the backdrop mesh and the material.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraMask : UpdateManagedBehaviour, ILateTickable {
    /// <summary>
    /// Must exist in the project's layer list; LayerMask.NameToLayer returns -1 for an unknown
    /// name.
    /// </summary>
    public const string MASK_LAYER_NAME = "MaskedOut";

    Renderer _bg;
    Camera _camera;

    float _curAlpha;
    float _fadeTime;
    bool _fadingOut;

    /// <summary>
    /// Holds the roots whose original layer must be restored; Release and ResetLayerRecursively
    /// both read it.
    /// </summary>
    Dictionary <GameObject, string> _maskedObjectsWithOriginalLayer = new Dictionary <GameObject, string> ();

    public static CameraMask Create (Camera baseCamera, float fadeTime, Color bgColor, params GameObject[] maskedObjects) {
        var go = new GameObject ("Camera clone");

        go.transform.parent = baseCamera.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        
        var maskCamera = go.AddComponent <Camera> ();
        // CopyFrom also copies culling mask, depth and clear flags, so those are overwritten after
        // it.
        maskCamera.CopyFrom (baseCamera);
        
        var maskComponent = go.AddComponent <CameraMask> ();
        maskCamera.cullingMask = 1 << LayerMask.NameToLayer (MASK_LAYER_NAME);
        // One above the base camera's depth renders later, and clearing only depth keeps the base
        // image beneath the backdrop and masked objects.
        maskCamera.depth = baseCamera.depth + 1;
        maskCamera.clearFlags = CameraClearFlags.Depth;

        maskComponent.Setup (fadeTime, bgColor, maskedObjects);

        return maskComponent;
    }

    public void FadeOut (float time) {
        _fadeTime = time;
        _fadingOut = true;
    }

    void Setup (float fadeTime, Color bgColor, GameObject[] maskedObjects) {
        _fadeTime = fadeTime;
        _camera = GetComponent <Camera> ();
        _bg = CreateBgRenderer ();
        _bg.material.color = bgColor;
        // Starts fully transparent so LateTick can fade it in.
        SetMaterialAlpha (0f);

        for (var i = 0; i < maskedObjects.Length; i++) {
            // Null or destroyed entries are skipped through Unity's object truth test.
            if (maskedObjects[i])
                SetLayerRecursivelyAndAddToDictionary (maskedObjects[i]);
        }
    }

    public void AddObjectToMask (GameObject obj) {
        SetLayerRecursivelyAndAddToDictionary (obj);
    }

    /// <summary>
    /// Only roots whose layer differs from their parent's are recorded, so restoring a root also
    /// restores children that inherited its layer. An object already masked, itself or through a
    /// parent, is left to the entry that restores it.
    /// </summary>
    void SetLayerRecursivelyAndAddToDictionary (GameObject obj, string parentLayer = "") {
        var originalLayer = LayerMask.LayerToName (obj.layer);
        if (originalLayer == MASK_LAYER_NAME)
            return;

        obj.layer = LayerMask.NameToLayer (MASK_LAYER_NAME);

        // Dictionary.Add would throw on a duplicate, but a recorded object already carries the
        // mask layer and returns at the check above unless its layer is changed elsewhere.
        if (originalLayer != parentLayer)
            _maskedObjectsWithOriginalLayer.Add (obj, originalLayer);

        for (var i = 0; i < obj.transform.childCount; i++) {
            var child = obj.transform.GetChild (i).gameObject;
            // Children are compared with this object's original layer, not the mask layer, so
            // those that matched it are covered by this entry.
            SetLayerRecursivelyAndAddToDictionary (child, originalLayer);
        }
    }

    /// <summary>
    /// Restores the original layers, then destroys the mask camera and the backdrop with it, its
    /// mesh and its material copy.
    /// </summary>
    public void Release () {
        foreach (var mask in _maskedObjectsWithOriginalLayer)
            ResetLayerRecursively (mask.Key, mask.Value);

        // Meshes and materials created at runtime are not freed by destroying the GameObject, so
        // they are destroyed explicitly.
        Destroy (_bg.GetComponent <MeshFilter> ().sharedMesh);
        Destroy (_bg.material);
        Destroy (gameObject);
    }

    void ResetLayerRecursively (GameObject obj, string originalLayer) {
        if (!obj) return;

        obj.layer = LayerMask.NameToLayer (originalLayer);

        for (var i = 0; i < obj.transform.childCount; i++) {
            var child = obj.transform.GetChild (i).gameObject;

            // A child with its own entry is restored by that entry to its own original layer.
            if (_maskedObjectsWithOriginalLayer.ContainsKey (child))
                continue;

            ResetLayerRecursively (child, originalLayer);
        }
    }

    Renderer CreateBgRenderer () {
        var go = new GameObject ();
        var mesh = new Mesh ();

        // Placed 10 units inside the far clip plane so it stays in range and behind nearer masked
        // objects.
        var depth = _camera.farClipPlane - 10;

        // Viewport points from -0.1 to 1.1 push the quad 10% past each screen edge; the order is
        // top-left, top-right, bottom-right, bottom-left.
        mesh.vertices = new[] {
            _camera.ViewportPointToRay (new Vector2 (-0.1f, 1.1f)).GetPoint (depth),
            _camera.ViewportPointToRay (new Vector2 (1.1f, 1.1f)).GetPoint (depth),
            _camera.ViewportPointToRay (new Vector2 (1.1f, -0.1f)).GetPoint (depth),
            _camera.ViewportPointToRay (new Vector2 (-0.1f, -0.1f)).GetPoint (depth)
        };

        // Two triangles split the quad along the diagonal from vertex 1 to vertex 3.
        mesh.triangles = new[] {
            0, 1, 3,
            1, 2, 3
        };

        go.AddComponent <MeshFilter> ().mesh = mesh;

        // On the mask layer, so only the mask camera draws it.
        go.layer = LayerMask.NameToLayer (MASK_LAYER_NAME);
        var r = go.AddComponent <MeshRenderer> ();
        r.material = MaterialHub.Instance.fadeMaterial;
        go.transform.parent = transform;
        return r;
    }

    void SetMaterialAlpha (float alpha) {
        var c = _bg.material.color;
        c.a = alpha;
        _bg.material.color = c;
    }

    public void LateTick () {
        if (_fadingOut) {
            // Alpha drops by deltaTime/_fadeTime per frame: with a fade time of 0.5 and frames of
            // 0.02 s, that is 0.04 a frame, so a full fade takes about 25 frames.
            _curAlpha -= Time.deltaTime / _fadeTime;
            SetMaterialAlpha (_curAlpha);

            if (_curAlpha < 0f)
                Release ();
        } else {
            _curAlpha += Time.deltaTime / _fadeTime;
            SetMaterialAlpha (_curAlpha);
            // Clamped only after the colour is set, which keeps _curAlpha at most 1 so a later
            // fade-out starts from full opacity.
            _curAlpha = Mathf.Clamp01 (_curAlpha);
        }
    }

    protected override void Destroy () { }
}
