/*
 * Stores animation curves tuned in the Unity inspector, grouped by area: camera, collision,
 * character blueprint, attachment points, GUI, chart, potted plants and shelves. It also offers a
 * static helper that turns a start time and a duration into a 0–1 progress value, which can be
 * used to sample these curves.
 */
using BELMEZA;
using UnityEngine;

public class AnimationCurveManager : SingleBehaviour<AnimationCurveManager>
{
    #region - Customize these animation curves in editor -

    [Header("Camera")]
    public AnimationCurve StartCameraFollowAnimationCurve;
    public AnimationCurve CameraZoomCurve;

    [Header("Collision")]
    public AnimationCurve characterCollisionCurve;

    [Header("Blueprints")]
    public CharacterAnimationCurvesBlueprint defaultCharacterAnimationBlueprint;

    [Header("Attachment Points")]
    public AnimationCurve upAndDownIdle;

    [Header("GUI")]
    public TranslationXYZAnimationCurves onPressScaleCurve;
    public TranslationXYZAnimationCurves idlePulsationScaleCurve;


    [Header("Chart")]
    public AnimationCurve chartLineAppearCurve;

    [Header("Potted plants")]
    public AnimationCurve sillhoueteChangeScaleCurve;

    [Header("Shelfs rotations")]
    public AnimationCurve onShelfShake;
    public AnimationCurve onShelfWeightEnter;
    public AnimationCurve onShelfWeightExit;


    #region - END Customize these animation curves in editor -
    /// <summary>
    /// Progress is the elapsed time divided by the duration, clamped to 0–1, and Time.time is used
    /// when no current time is passed; for example, start 2, duration 4 and time 3 gives 0.25,
    /// while time 7 gives 1. A zero duration returns 1 without dividing.
    /// </summary>
    public static float CurrentProgressFromStartAndDuration(float startTime, float duration, float? currentTime = null)
    {
        if (!currentTime.HasValue)
            currentTime = Time.time;

        if (duration == 0)
            return 1;

        return Mathf.Clamp01((currentTime.Value - startTime) / duration);
    }

    #endregion
}
#endregion
