/*
 * Renders a camera once into a temporary render texture and copies the result into the bottom rows
 * of a given texture, centred horizontally.
 */
using UnityEngine;

/// <summary>
/// Class for rendering camera screenshots into textures
/// </summary>
public class ScreenshotManager
{
    public static void TakeScreenshot(Camera camera, Texture2D texture, Vector2i renderTextureSize)
    {
        RenderTexture rt = RenderTexture.GetTemporary(renderTextureSize.x, renderTextureSize.y, 32, RenderTextureFormat.ARGB32);

        camera.targetTexture = rt;
        camera.Render();

        // Centres the copy: a 512-wide texture with a 256-wide render gives a shift of 128.
        int shift = (texture.width - renderTextureSize.x) / 2;
        RenderTexture.active = rt;
        texture.ReadPixels(new Rect(0, 0, renderTextureSize.x, renderTextureSize.y), shift, 0);
        texture.Apply();

        RenderTexture.active = null;
        camera.targetTexture = null;

        RenderTexture.ReleaseTemporary(rt);
    }
}
