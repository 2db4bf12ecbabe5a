/*
 * Exposes parameterless public methods that turn named face, seed and voice cues into calls on the
 * linked CharacterPlant. Eye methods pass an EyeAnimations id to AnimateEyeReaction, and mouth
 * methods pass a MouthAnimations id to AnimateMouthReaction, both on the plant's attachment
 * points. Several method names share one id. The seed methods spawn a seed through
 * EvolutionManager only when it allows one, and OnVoice forwards an audio id to the plant's voice.
 * No method checks character, so it must be assigned before any of them runs.
 */
using UnityEngine;

public class CharacterEventReceiver : UpdateManagedBehaviour {
    /// <summary>
    /// Assigned from outside, because the class never sets it itself.
    /// </summary>
    public CharacterPlant character;

    /// <summary>
    /// Each eye method only forwards one id, and the receiver keeps no state between calls.
    /// </summary>
    public void EyeBlink()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeBlinkAnimID);
    }

    public void EyeSquint()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeSquintLoopAnimID);
    }

    public void EyeDoubleBlink()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeDoubleBlinkAnimID);
    }

    public void EyeLongBlink()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeLongBlinkAnimID);
    }

    public void EyeSquintLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeSquintLoopAnimID);
    }
    public void EyeNeutralPose()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeNeutralPoseAnimID);
    }
    public void EyeNeutralLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeNeutralLoopAnimID);
    }
    public void EyeAngryLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeBlinkAnimID);
    }
    public void EyeEnergeticLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeHappyLoopAnimID);
    }
    /// <summary>
    /// Passes the same id as EyeEnergeticLoop.
    /// </summary>
    public void EyeHappyLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeHappyLoopAnimID);
    }
    public void EyeSadLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeSadLoopAnimID);
    }
    public void EyeSleepyLoop()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeSleepyLoopAnimID);
    }

    public void EyeReactHappy()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeReactHappyID);
    }

    public void EyeReactionSad()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeReactSadID);
    }

    public void EyeReactAngry()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeReactAngryID);
    }

    public void EyeReactSurprised()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeReactSurpriseID);
    }
    public void EyeLookRight()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeLookRightID);
    }
    public void EyeLookLeft()
    {
        character.attachmentPoints.AnimateEyeReaction(EyeAnimations.eyeEyeLookLeftID);
    }

    /// <summary>
    /// Mouth methods mirror the eye ones but go through AnimateMouthReaction with MouthAnimations
    /// ids.
    /// </summary>
    public void MouthHappyLoop()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthHappyLoopAnimID);
    }

    public void MouthNeutralLoop()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthNeutralLoopAnimID);
    }

    public void MouthSadLoop()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthSadLoopAnimID);
    }

    public void MouthAngryLoop()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthAngryLoopAnimID);
    }

    public void MouthReactSmallSmile()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactHappyAnimID);
    }

    /// <summary>
    /// Shares its id with MouthReactSmallSmile and MouthReactHappy, so these three cues pass the
    /// same id.
    /// </summary>
    public void MouthReactBigSmile()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactHappyAnimID);
    }

    public void MouthReactHappy()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactHappyAnimID);
    }

    public void MouthReactSurprised()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactSurprisedAnimID);
    }

    public void MouthReactShocked()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactShockedAnimID);
    }

    public void MouthReactDisgust()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactDisgustAnimID);
    }

    public void MouthReactScared()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactScaredAnimID);
    }

    public void MouthReactTasty()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactTastyAnimID);
    }

    /// <summary>
    /// Passes the same id as MouthReactTasty.
    /// </summary>
    public void MouthReactYummy()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactTastyAnimID);
    }

    public void MouthReactLaughter()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactLaughterAnimID);
    }

    public void MouthReactWow()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactWowAnimID);
    }

    public void MouthReactYawn()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactYawnAnimID);
    }

    public void MouthSayName()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthSayNameAnimID);
    }

    public void MouthReactSad()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactSadID);
    }

    public void MouthSpit()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthSpitID);
    }

    public void MouthReactPuke()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactPukeID);
    }

    public void MouthReactNiceAaa()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactNiceAaaID);
    }

    public void MouthReactNiceOoo()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactNiceOooID);
    }

    public void MouthReactNiceMmm()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactNiceMmmID);
    }

    public void MouthReactDislike()
    {
        character.attachmentPoints.AnimateMouthReaction(MouthAnimations.mouthReactDislikeID);
    }

    public void SeedSpit()
    {
        // The gate comes first, so when it refuses nothing else happens: no sound, no transform
        // lookup and no spawn.
        if (EvolutionManager.CanSpawnSeed())
        {
            var spawnTransform = character.attachmentPoints.GetMouthTransform();
            // The sound plays at the receiver's own position before the spawn point is settled, so
            // it also plays when the fallback transform is used.
            AudioManager.PlayEffect(AudioHub.general.plantSpit, this.transform.position);
            // Unity's bool conversion treats a missing or destroyed transform as false, which
            // sends the spawn to the default particle attachment point instead of the mouth.
            if (!spawnTransform)
            {
                spawnTransform = character.attachmentPoints.DefaultMainParticleSystemAttachmentTransform();
            }
            // Only the world position of the chosen transform is passed, together with the Spit
            // spawn type.
            EvolutionManager.Instance.OnSeedShouldSpawn(spawnTransform.position, EvolutionManager.EvoSeedSpawnType.Spit);
        }
    }

    public void SeedFart()
    {
        if (EvolutionManager.CanSpawnSeed())
        {
            // The spawn point is the world position of the descendant named root_jnt_anim,
            // searched from the plant's transform rather than this receiver's.
            var root = character.transform.FindMatchingRecursively("root_jnt_anim").position;
            // Unlike the spawn point, the sound uses the receiver's position.
            AudioManager.PlayEffect(AudioHub.general.plantFart, this.transform.position);
            EvolutionManager.Instance.OnSeedShouldSpawn(root, EvolutionManager.EvoSeedSpawnType.Fart);
        }
    }

    public void OnVoice(int audioID)
    {
        // The id is passed through unchanged, and its meaning belongs to characterVoice.
        character.characterVoice.PlayVoice(audioID);
    }

    /// <summary>
    /// Overrides the base hook with an empty body, so nothing runs for this receiver when it is
    /// invoked.
    /// </summary>
    protected override void Destroy()
    {
    }
}
