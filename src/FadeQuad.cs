/*
 * Draws a full-screen quad in one material colour after the attached camera renders, and fades
 * that colour's alpha to cover or reveal the scene. Each fade call stops any running fade, starts
 * _Fade and returns a duration. The Now variants set the colour or hide the quad at once. _draw
 * decides whether OnPostRender draws the quad. _isFading lets FadeOutColor start from the colour
 * on screen mid-fade.
 */
using UnityEngine;
using System.Collections;

public class FadeQuad : MonoBehaviour
{
    private float _fadeInDuration = 0.82f;
    private float _fadeOutDuration = 0.82f;
    public AnimationCurve fadeCurve;
    public Color loadingColor;
    public Material material;

    Camera _camera;
    bool _draw = true;
    bool _isFading;

    public float FadeOutDuration { get { return _fadeOutDuration; } }
    public bool IsFading { get { return _isFading; } }

    public static FadeQuad Instance;

    public void Awake()
    {
        Instance = this;
        // Replaces the assigned material with a per-instance copy, so colour changes and the
        // raised render queue stay on this object.
        material = new Material(material);
        material.renderQueue += 100;
        _camera = GetComponent<Camera>();
    }

    public Color GetCurrentColor()
    {
        return material.color;
    }

    /// <summary>
    /// Fade-ins go from opaque to fully transparent in the same hue, revealing the scene. By
    /// default the quad stops drawing once the fade ends.
    /// </summary>
    public float FadeInWhite(bool stopDrawAfterFade = true)
    {
        Color to = Color.white;
        to.a = 0f;
        StopAllCoroutines();
        StartCoroutine(_Fade(Color.white, to, _fadeInDuration, stopDrawAfterFade));
        //duration
        return _fadeInDuration;
    }

    /// <summary>
    /// Jumps straight to white with no animation, and stops any drawing if stopDrawAfterFade is
    /// set. Like the other instant fades, it stops a running fade.
    /// </summary>
    public void FadeOutWhiteNow(bool stopDrawAfterFade = false)
    {
        StopAllCoroutines();
        _isFading = false;
        material.color = Color.white;
        _draw = !stopDrawAfterFade;
    }

    public void FadeOutColorNow(Color color, bool stopDrawAfterFade = false)
    {
        StopAllCoroutines();
        _isFading = false;
        material.color = color;
        _draw = !stopDrawAfterFade;
    }

    public void FadeInNow()
    {
        StopAllCoroutines();
        _isFading = false;
        _draw = false;
    }

    public float FadeOutColor(Color color, bool stopDrawAfterFade = false, bool fromCurrentColor = false)
    {
        Color currentColor = Color.white;
        // Mid-fade, it starts from the colour on screen so the fade continues without a jump.
        // Otherwise it starts from the target hue at zero alpha.
        if (IsFading)
        {
            currentColor = GetCurrentColor();
        }
        else
        {
            currentColor = color;
            currentColor.a = 0;
        }
        StopAllCoroutines();
        StartCoroutine(_Fade(currentColor, color, _fadeOutDuration, stopDrawAfterFade));
        return _fadeOutDuration;
    }

    public float FadeInColor(Color color, bool stopDrawAfterFade = true)
    {
        Color to = color;
        to.a = 0f;
        StopAllCoroutines();
        StartCoroutine(_Fade(color, to, _fadeInDuration, stopDrawAfterFade));
        return _fadeInDuration;
    }

    public float FadeOutWhite(bool stopDrawAfterFade = false)
    {
        Color from = Color.white;
        from.a = 0f;
        StopAllCoroutines();
        StartCoroutine(_Fade(from, Color.white, _fadeOutDuration, stopDrawAfterFade));
        return _fadeOutDuration;
    }

    public float FadeInLoading(bool stopDrawAfterFade = true)
    {
        Color to = loadingColor;
        to.a = 0f;
        StopAllCoroutines();
        StartCoroutine(_Fade(loadingColor, to, _fadeInDuration, stopDrawAfterFade));
        return _fadeInDuration;
    }

    public float FadeOutLoading(bool stopDrawAfterFade = false)
    {
        FadeOutLoading(_fadeOutDuration, stopDrawAfterFade);
        return _fadeOutDuration;
    }

    public float FadeOutLoading(float duration, bool stopDrawAfterFade = false)
    {
        Color from = loadingColor;
        from.a = 0f;
        StopAllCoroutines();
        // Animates for only a fifth of the given duration but returns the full duration. With 0.82
        // it fades over 0.164 seconds and returns 0.82.
        StartCoroutine(_Fade(from, loadingColor, duration * 0.2f, stopDrawAfterFade));
        return duration;
    }

    public float GetFadeValue()
    {
        return material.color.a;
    }

    IEnumerator _Fade(Color from, Color to, float duration, bool stopDrawAfterFade)
    {
        // The start colour is applied and drawing is enabled before the first yield, so the quad
        // shows from this frame on.
        material.color = from;
        _draw = true;
        _isFading = true;

        // Two end-of-frame waits hold the start colour for about two frames before t starts
        // counting.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        float t = 0f;
        while (t < duration)
        {
            // fadeCurve maps the elapsed fraction to a blend. Halfway through, t / duration is 0.5
            // and the colour is Lerp(from, to, fadeCurve(0.5)). Color.Lerp clamps that blend to
            // 0..1.
            float percent = fadeCurve.Evaluate(t / duration);
            material.color = Color.Lerp(from, to, percent);
            yield return null;
            t += Time.deltaTime;
        }
        // Sets the exact end colour, since the last loop step stops short of t = duration.
        material.color = to;

        _draw = !stopDrawAfterFade;
        _isFading = false;
    }

    void OnPostRender()
    {
        if (_draw)
        {
            DrawScreenQuad();
        }
    }

    void DrawScreenQuad()
    {
        float z = _camera.nearClipPlane + 0.1f;
        material.SetPass(0);
        GL.PushMatrix();
        // LoadPixelMatrix makes vertex coordinates screen pixels, so the four vertices below cover
        // the whole screen.
        GL.LoadPixelMatrix();
        GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
        GL.Begin(GL.QUADS);

        GL.Vertex3(0f, 0f, z);
        GL.Vertex3(0f, Screen.height, z);
        GL.Vertex3(Screen.width, Screen.height, z);
        GL.Vertex3(Screen.width, 0f, z);

        GL.End();

        GL.PopMatrix();
    }
}
