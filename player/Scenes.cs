// The scenes as Unity would load them: only the objects that each scene's own code looks up,
// with placeholders for art.
using StandIn;
using UnityEngine;
using static Art;

public static class Scenes
{
    /// <summary>
    /// Each scene name is paired with the method that builds its objects; the last seven hand off
    /// to each station's own Build.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("IntroScene", Intro);
        Engine.AddScene("TitleScene", Title);
        Engine.AddScene("LoaderScene", Loader);
        Engine.AddScene("Lab", LabScene.Build);
        Engine.AddScene("ChartScene", ChartScene.Build);
        Engine.AddScene("CrossBreedScene", CrossBreedScene.Build);
        Engine.AddScene("CloningMachineScene", CloningMachineScene.Build);
        Engine.AddScene("GrowLightScene", GrowLightScene.Build);
        Engine.AddScene("NutritionScene", NutritionScene.Build);
        Engine.AddScene("WaterTankScene", WaterTankScene.Build);
    }

    /// <summary>The data assets that Resources.Load returns, as the game ships them.</summary>
    public static void Resources()
    {
        // Each value is a function that makes the asset, registered under its key unchanged.
        foreach (System.Collections.Generic.KeyValuePair<string, System.Func<Object>> resource in GameData.Resources())
        {
            Engine.AddResource(resource.Key, resource.Value);
        }
    }

    public static void Intro()
    {
        IntroController intro = new GameObject("IntroController").AddComponent<IntroController>();
        intro.variantsCollection = new ShaderVariantCollection { name = "variantsCollection" };
    }

    public static void Title()
    {
        // MainCamera gives the camera its Camera and fade before the title's two animation clips
        // are added to it.
        GameObject camera = MainCamera();
        Animation cameraAnimation = camera.AddComponent<Animation>();
        // Each clip is added under the same name it was made with, so it can be played by that
        // name.
        cameraAnimation.AddClip(Clip("TitleCameraIntro", 1.5f), "TitleCameraIntro");
        cameraAnimation.AddClip(Clip("TitleCameraLoop", 4f), "TitleCameraLoop");
        camera.AddComponent<TitleCamera>();

        GameObject logoObject = new GameObject("Logo");
        logoObject.transform.position = new Vector3(0f, 2.5f, 0f);
        Logo logo = logoObject.AddComponent<Logo>();
        logo.animation = logoObject.AddComponent<Animation>();
        logo.animation.AddClip(Clip("LogoIntro", 1f), "LogoIntro");
        logo.animation.AddClip(Clip("LogoBump", 0.5f), "LogoBump");
        GameObject letter = new GameObject("LogoLetter");
        letter.transform.SetParent(logoObject.transform, false);
        letter.AddComponent<Animation>();
        // The letter's Animation already exists when this component is added, and the loop below
        // fills it with the component's four clips.
        LogoInteractiveObject part = letter.AddComponent<LogoInteractiveObject>();
        part.collider = letter.AddComponent<BoxCollider>();
        part.collider.size = new Vector3(4f, 1.5f, 1f);
        part.onTouchDownClip = Clip("onTouchDownClip", 0.2f);
        part.onTouchUpClip = Clip("onTouchUpClip", 0.2f);
        part.onTouchOutClip = Clip("onTouchOutClip", 0.2f);
        part.idleClip = Clip("idleClip", 2f);

        // Each clip is keyed by its own name, so the four names given to Clip must differ or one
        // entry would replace another.
        foreach (AnimationClip clip in new[] { part.onTouchDownClip, part.onTouchUpClip, part.onTouchOutClip, part.idleClip })
        {
            letter.GetComponent<Animation>().AddClip(clip, clip.name);
        }

        GameObject eyesObject = new GameObject("Eyes");
        eyesObject.transform.position = new Vector3(0f, 0.5f, 0f);
        TitleEyeController eyes = eyesObject.AddComponent<TitleEyeController>();
        // Each eye part is one child object placed at the Eyes origin, wrapped in a one-element
        // array.
        eyes.eyes = new[] { Child(eyesObject, "eye") };
        eyes.lowerLids = new[] { Child(eyesObject, "lowerLid") };
        eyes.upperLids = new[] { Child(eyesObject, "upperLid") };
        eyes.startFollowTouchSpeedCurve = Curve(0.5f);

        GameObject button = new GameObject("PlayButton");
        button.transform.position = new Vector3(0f, -3f, 0f);
        button.AddComponent<BoxCollider>().size = new Vector3(3f, 1.5f, 1f);
        UiAnimationCurveButton playButton = button.AddComponent<UiAnimationCurveButton>();
        // Curves is the helper at the end of this class: three equal curves, one per axis, of the
        // given length.
        playButton.appearScaleCurve = Curves(0.4f);
        playButton.pressScaleCurve = Curves(0.1f);

        GameObject introPlane = new GameObject("IntroPlane");
        Animator introPlaneAnimator = introPlane.AddComponent<Animator>();
        introPlaneAnimator.enabled = false;

        GameObject buttonSound = new GameObject("PlayButtonSound");
        buttonSound.AddComponent<AudioSource>().clip = Sound("playButtonSound", 1f);

        TitleController title = new GameObject("TitleController").AddComponent<TitleController>();
        title.playButton = playButton;
        title.introPlane = introPlaneAnimator;
        // SoundOverScenes sits on the same object as the AudioSource that holds the play button's
        // sound.
        title.playButtonSound = buttonSound.AddComponent<SoundOverScenes>();
        title.mainAudioLoop = Effect<SALoop>("mainAudioLoop", 20f);
        title.leafFadeAudio = Effect<SAEffect>("leafFadeAudio", 1.5f);
    }

    public static void Loader()
    {
        MainCamera();
        LoaderController loader = new GameObject("LoaderController").AddComponent<LoaderController>();
        // Two loader objects are made, each with a hidden sprite and a disabled animator.
        loader.animators = new Animator[2];
        for (int i = 0; i < loader.animators.Length; i++)
        {
            GameObject go = new GameObject("Loader" + i);
            go.AddComponent<SpriteRenderer>().enabled = false;
            loader.animators[i] = go.AddComponent<Animator>();
            loader.animators[i].enabled = false;
        }
    }

    /// <summary>The camera that Camera.main finds, with the fade quad drawn over it.</summary>
    private static GameObject MainCamera()
    {
        // Title and Loader each call this first, and it sits ten units back along z from objects
        // placed at z zero.
        GameObject camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<Camera>();
        FadeQuad fade = camera.AddComponent<FadeQuad>();
        fade.fadeCurve = Curve(1f);
        fade.loadingColor = new Color(0f, 0f, 0f, 1f);
        fade.material = new Material(Shader.Find("material")) { name = "material" };
        return camera;
    }

    private static Transform Child(GameObject parent, string name)
    {
        Transform child = new GameObject(name).transform;
        // Passing false keeps the local position at zero, so the child starts at the parent's
        // origin.
        child.SetParent(parent.transform, false);
        return child;
    }

    private static TranslationXYZAnimationCurves Curves(float duration)
    {
        // All three axes share one duration, so the translation ends on every axis at once.
        return new TranslationXYZAnimationCurves { translationX = Curve(duration), translationY = Curve(duration), translationZ = Curve(duration) };
    }
}
