/*
 * Fades a set of shadow renderers according to where the plant stands relative to each shadow.
 * Alpha drops as the plant moves further along +Z past the shadow, and as the shadow rises further
 * above the plant between alphaYStart and alphaYEnd. Each renderer is disabled when its alpha
 * reaches zero.
 */
using UnityEngine;

public class LabShelfShadowManager : MonoBehaviour
{
    public Renderer[] shadowRenderers;

    int _AlphaID;

    public float alphaZFade = 3;
    public float alphaYEnd = 3;
    public float alphaYStart = 1;

    private void Start()
    {
        _AlphaID = Shader.PropertyToID("_Alpha");
    }

    CharacterPlant _plant;

    private void Update()
    {
        if (_plant == null)
        {
            _plant = GameManager.Instance.currentSceneController.currentPlant;
        }
        else
        {
            var pos = _plant.transform.position;
            for (int i = 0; i < shadowRenderers.Length; i++)
            {
                var r = shadowRenderers[i];
                var shadowPos = r.transform.position;
                // For example, with alphaZFade 3, a plant 1.5 units past the shadow gives 0.5. A
                // shadow 2 above with start 1 and end 3 gives another 0.5, so alpha is 0.25.
                var alpha = Mathf.Lerp(1, 0, (pos.z - shadowPos.z) / alphaZFade);
                alpha *= Mathf.Lerp(1, 0, (shadowPos.y - pos.y - alphaYStart) / (alphaYEnd - alphaYStart));
                // The two factors are multiplied before the clamp, so two negative factors give a
                // positive alpha and leave the renderer enabled.
                r.enabled = alpha > 0;
                // Renderer.material makes a per-renderer material copy on first use, and OnDestroy
                // releases these copies.
                r.material.SetFloat(_AlphaID, Mathf.Clamp01(alpha));
            }
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < shadowRenderers.Length; i++)
        {
            // Skips renderers that are already destroyed.
            if (shadowRenderers[i] != null)
                Destroy(shadowRenderers[i].material);
        }
    }
}
