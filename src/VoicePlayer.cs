/*
 * Pairs voice clip names with mouth animation indexes and keeps the list in a blueprint asset that
 * can be looked up by clip name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VoiceToMouthAnimation {
    [ClipToStringDrawer]
    public string voiceClipName;
    [AnimationStateToIntDrawer("Assets/Graphics/Animations/Controllers/mouth_animController.controller")]
    public int mouthAnimation;
}

[CreateAssetMenu]
public class VoiceToMouthAnimationBlueprint : Blueprint {
    public static string RESOURCE_PATH = "VoiceToMouthAnimations";
    /// <summary>
    /// Asset path under a Resources folder, built from RESOURCE_PATH, which is also its resource
    /// name.
    /// </summary>
    public static string PATH = "Assets/Data/Resources/" + RESOURCE_PATH + ".asset";

    public List <VoiceToMouthAnimation> mapping;

    public int MouthAnimationForVoice (string voice) {
        for (var i = 0; i < mapping.Count; i++) {
            var entry = this.mapping[i];

            // The comparison is ordinal and case-sensitive, the first match wins, and a name with
            // no entry gives 0.
            if (entry.voiceClipName.Equals (voice, StringComparison.Ordinal))
                return entry.mouthAnimation;
        }

        return 0;
    }
}
