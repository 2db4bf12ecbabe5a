/*
 * Ties the parent water tank's renderers to the evolution screen transition. During the fade-out
 * the renderers are enabled and faded through the _Fade material value, at full white the tank is
 * emptied, and after the fade-in they are hidden. Setup subscribes to the EvolutionManager events
 * and Destroy unsubscribes.
 */
using UnityEngine;

public class WaterTankEvolutionFlowHandler : UpdateManagedBehaviour, ISetuppable
{
    const string MATERIAL_PROPERTY = "_Fade";

    public Renderer[] affectedRenderers;
    public AnimationCurve normalizedFadeToAlphaCurve;

    int _propertyId;
    float _curAlpha;
    EvolutionManager _evolutionManager;

    public void Setup() {
        _evolutionManager = SingleBehaviour<EvolutionManager>.Instance;
        _evolutionManager.FadeOutComplete += OnScreenWhite;
        _evolutionManager.FadeInComplete += OnFadeInComplete;
        _evolutionManager.FadeUpdate += FadeUpdate;
        _propertyId = Shader.PropertyToID(MATERIAL_PROPERTY);
    }

    void OnScreenWhite() {
        // reset water to empty
        var host = GetComponentInParent<WaterTank>();
        host.waterLevel = 0f;
    }

    void OnFadeInComplete() {
        for(int i = 0; i < affectedRenderers.Length; i++) {
            affectedRenderers[i].enabled = false;
        }
    }

    // smoothly Fade In / Fade out THIS component Renderers based on evolution system during transition
    void FadeUpdate(bool isFadingIn, float fadeTime) {
        if(isFadingIn) return; // do nothing when fading in
        for(int i = 0; i < affectedRenderers.Length; i++) {
            affectedRenderers[i].enabled = true;
            // Renderer.material returns a per-renderer instance, so each renderer gets its own
            // fade value from the curve sampled at fadeTime.
            affectedRenderers[i].material.SetFloat(_propertyId, normalizedFadeToAlphaCurve.Evaluate(fadeTime));
        }
    }

    protected override void Destroy() {
        // Skips unsubscribing when Setup never ran and no manager was stored.
        if(_evolutionManager != null) {
            _evolutionManager.FadeOutComplete -= OnScreenWhite;
            _evolutionManager.FadeInComplete -= OnFadeInComplete;
            _evolutionManager.FadeUpdate -= FadeUpdate;
        }
    }
}
