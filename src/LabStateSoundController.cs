/*
 * Queues one landing, pick-up, throw or jump sound plus a voice line for a plant, and plays them
 * after short delays. Each event stores the pending effect and voice and restarts the state clock
 * through SetState. Tick must run every frame to release them once their delays pass. Collision
 * sounds play immediately instead. Disable only mutes the queued sounds, which are still used up.
 */
using UnityEngine;

public class LabStateSoundController
{
    public static float MIN_FORCE_FOR_HARD_IMPACT = 20f;
    CharacterPlant _plant;
    CharacterPlant.State _curState;
    float _stateChangeTime;
    bool _disabled = false;
    
    bool _hasPlayedSFX = true;
    bool _hasPlayedVoice = true;
    
    SAEffect _pendingSFX;
    CharacterVoice.VoiceEffect _pendingVoice;
    float _sfxDelay;
    float _voiceDelay;
    float _pendingVolume;
    float _lastLandingTime;

    public LabStateSoundController(CharacterPlant plant)
    {
        _plant = plant;
    }

    private void SetState(CharacterPlant.State state, float sfxDelay = 0.06f, float voiceDelay = 0.06f, float pendingVolume = 1)
    {
        _curState = state;
        _stateChangeTime = Time.time;
        _sfxDelay = sfxDelay;
        _voiceDelay = voiceDelay;
        _pendingVolume = pendingVolume;
        _hasPlayedSFX = false;
        _hasPlayedVoice = false;
    }
    
    public void Impacted(float impactMagnitude, bool hurt)
    {
        // Impacts above 20 use the hard sound; the volume is the magnitude over 20, clamped by
        // Lerp, so 10 gives 0.5.
        var effect = impactMagnitude > MIN_FORCE_FOR_HARD_IMPACT ? AudioHub.general.plantCollisionHard : AudioHub.general.plantCollisionSoft;

        AudioManager.PlayEffect(effect, _plant.transform.position, Mathf.Lerp(0f, 1f, impactMagnitude / 20f));
      
        if (hurt)
        {
            _plant.characterVoice.PlayVoice(CharacterVoice.VoiceEffect.hurtGrunt);
        }
    }

    public void Landed(float impactMagnitude, bool hurtLanding, bool isWet)
    {
        // Ignores landings within 0.24 s of the previous one, and any event while a landing sound
        // is still pending, so the landing sound is not overwritten.
        if (_lastLandingTime > Time.time - 0.24f || (_curState == CharacterPlant.State.Idle && !_hasPlayedSFX))
            return;

        _pendingSFX = impactMagnitude > MIN_FORCE_FOR_HARD_IMPACT ? AudioHub.general.plantLandsHard : AudioHub.general.plantLandsSoft;
        _pendingVoice = hurtLanding ? CharacterVoice.VoiceEffect.hurtGrunt : CharacterVoice.VoiceEffect.none;
        
        SetState(CharacterPlant.State.Idle);
        _lastLandingTime = Time.time;
        
        if (isWet)
            AudioManager.PlayEffect(AudioHub.general.plantLandsSplash, _plant.transform.position);
    }

    public void PickedUp()
    {
        // Seedlings make no pick-up sound; on average, one pick-up in five adds an annoyed grunt
        // after 0.2 s.
        if (_plant.IsSeedling() || (_curState == CharacterPlant.State.Idle && !_hasPlayedSFX))
            return;

        _pendingSFX = AudioHub.general.plantPickUp;
        _pendingVoice = UnityEngine.Random.value > 0.8f ? CharacterVoice.VoiceEffect.annoyedGrunt : CharacterVoice.VoiceEffect.none;
        SetState(CharacterPlant.State.Flying, voiceDelay: 0.2f);
    }

    public void Thrown()
    {
        if (_curState == CharacterPlant.State.Idle && !_hasPlayedSFX)
            return;

        _pendingSFX = AudioHub.general.plantThrown;
        _pendingVoice = CharacterVoice.VoiceEffect.jumpGrunt;
        // Throws and jumps play their sound with no delay, while the voice keeps the default 0.06
        // s delay.
        SetState(CharacterPlant.State.Jumping, 0.0f);
    }

    public void Jumped()
    {
        if (_curState == CharacterPlant.State.Idle && !_hasPlayedSFX)
            return;

        _pendingSFX = AudioHub.general.plantJump;
        _pendingVoice = CharacterVoice.VoiceEffect.jumpGrunt;
        SetState(CharacterPlant.State.Jumping, 0.0f);
    }

    public void Tick()
    {
        // Both delays count from the last SetState call.
        float deltaTime = Time.time - _stateChangeTime;

        if (!_hasPlayedSFX && deltaTime > _sfxDelay)
        {
            // Seedlings play at a fifth of the volume.
            if (_plant.IsSeedling())
                _pendingVolume *= 0.2f;

            // The sound is marked as played even when muted, so re-enabling does not replay it.
            if (!_disabled)
                AudioManager.PlayEffect(_pendingSFX, _plant.rigidbody.position, _pendingVolume);

            _hasPlayedSFX = true;
        }

        if (!_hasPlayedVoice && deltaTime > _voiceDelay)
        {
            if (!_disabled)
                _plant.characterVoice.PlayVoice(_pendingVoice);

            _hasPlayedVoice = true;
        }
    }

    public void Disable()
    {
        _disabled = true;
    }

    public void Enable()
    {
        _disabled = false;
    }
}
