/*
 * Plays one character's voice effects through the audio manager at the mouth position, with one
 * active sound at a time ranked by priority. PlayVoice maps an effect to a clip from the character
 * audio hub and fades out any current sound. It also starts a mouth animation when the clip has
 * one. Tick must run every frame: it clears finished sounds, plays the effect queued by
 * InterruptPlay, and counts down a delay set by the two-argument PlayVoice. Disable blocks every
 * later PlayVoice call until Enable runs.
 */
using UnityEngine;

public class CharacterVoice
{
	public enum VoiceEffect
	{
		/// <summary>
		/// The value -100 keeps none apart from the effect numbers 0 to 16. The int overload of
		/// PlayVoice relies on those numbers.
		/// </summary>
		none = -100,
		uniqueCall = 0,
		anticipation = 1,
		annoyedGrunt = 2,
		disgusted = 3,
		dislike = 4,
		eating = 5,
		feelNice = 6,
		feelReallyNice = 7,
		happyEvolution = 8,
		hurtGrunt = 9,
		jumpGrunt = 10,
		puke = 11,
		singing = 12,
		surprised = 13,
		powerup = 14,
		tickledLaugh = 15,
        yummy = 16
	}

	public float Volume;

	public bool IsSeedling;

	private PersonalityType _personality;

	private float _pitch;

	private CharacterAudioHub _hub;

	private SAEffect _uniqueCall;

	private Transform _mouthTransform;

	private SASource _currentlyPlaying;

	/// <summary>
	/// Set by the delayed PlayVoice and played when Tick's countdown crosses zero; only one delayed
	/// effect is held at a time.
	/// </summary>
	private VoiceEffect _delayedEffect;

	/// <summary>
	/// Set by InterruptPlay and played by Tick once the faded sound reports done; every PlayVoice
	/// call clears it.
	/// </summary>
	private VoiceEffect _queueEffect;

	private MouthAccessory _mouth;

	private PlantTypeID _plantID;

	private float _lastStartTime;

	private float _lastStopTime;

	private int _curPriority;

	private bool _disabled;
	
	private bool _isAnimatingMouth;
	
	/// <summary>
	/// A value of 0 or less means no pending delayed effect, since Tick only counts down positive
	/// values.
	/// </summary>
	private float _delay = -1f;

	public CharacterVoice(PersonalityType personality, float pitch, CharacterAudioHub hub, SAEffect uniqueCall, Transform mouthTransform, PlantTypeID plantID, MouthAccessory mouth = null)
	{
		_personality = personality;
		_pitch = pitch;
		_hub = hub;
		_mouthTransform = mouthTransform;
		_uniqueCall = uniqueCall;
		_mouth = mouth;
		_plantID = plantID;
		Volume = 1f;
	}

	public float GetPitch()
	{
		return _pitch;
	}

	public void Tick()
	{
		// The reference is kept until Tick sees the source is done, so _lastStopTime is the frame
		// time of that check.
		if (_currentlyPlaying != null && _currentlyPlaying.IsDone())
		{
			_currentlyPlaying = null;
			_lastStopTime = Time.time;
			if (_queueEffect != VoiceEffect.none)
			{
				PlayVoice(_queueEffect);
			}
		}
		if (_delay > 0f)
		{
			// The countdown uses frame time. For example, a delay of 0.5 at 60 fps fires on about
			// the 30th tick.
			_delay -= Time.deltaTime;
			if (_delay <= 0f)
			{
				PlayVoice(_delayedEffect);
				_delayedEffect = VoiceEffect.none;
			}
		}
	}
	
	/// <summary>
	/// While a sound plays, lower-priority requests are dropped; equal or higher fades the current
	/// sound and queues this one for when it ends. With no sound, it plays at once.
	/// </summary>
	public void InterruptPlay(VoiceEffect audioID)
	{
		if (IsPlaying() && _curPriority > GetPriority(audioID))
		{
			return;
		}
		// Fading rather than stopping lets the queued effect start from Tick only after the
		// current source finishes.
		FadeOut();
		_queueEffect = audioID;
		// Zeroing the delay cancels any pending delayed effect, so the interrupt takes its place.
		_delay = 0f;
		if (_currentlyPlaying == null)
		{
			PlayVoice(audioID);
		}
	}

	public bool Available(float wantedTimeGap)
	{
		// Both conditions must hold: nothing is playing, and the silence since the last stop is
		// longer than the gap asked for.
		return !IsPlaying() && TimeSinceLastVoiceEnded() > wantedTimeGap;
	}

	public void Disable()
	{
		_disabled = true;
	}

	public void Enable()
	{
		_disabled = false;
	}

	public bool IsPlaying()
	{
		return _currentlyPlaying != null && !_currentlyPlaying.IsDone();
	}

	public bool IsAnimatingMouth()
	{
		return IsPlaying() && _isAnimatingMouth;
	}

	public float TimeSinceLastVoiceEnded()
	{
		return Time.time - _lastStopTime;
	}

	public float TimeSinceLastVoiceStarted()
	{
		return Time.time - _lastStartTime;
	}

	public void PlayVoice(int audioID)
	{
		// The int is cast without a range check, so any value outside the enum reaches the default
		// case and throws.
		PlayVoice((VoiceEffect)audioID);
	}
	
	public void PlayVoice(VoiceEffect audioID, float delay)
	{
		if (audioID == VoiceEffect.none || _hub == null)
		{
			return;
		}
		// This overwrites any earlier pending delayed effect. A delay of 0 or less is stored but
		// never plays, because Tick only acts on positive values.
		_delay = delay;
		_delayedEffect = audioID;
	}
	
	public void FadeOut(float fadeTime = 0.1f)
	{
		if (_currentlyPlaying != null)
		{
			_currentlyPlaying.FadeOut(fadeTime);
		}
	}

	public SASource PlayVoice(VoiceEffect audioID)
	{
		// The queue is cleared first, so even a rejected or disabled call drops a queued
		// interrupt.
		_queueEffect = VoiceEffect.none;
		if (_disabled || audioID == VoiceEffect.none || _hub == null)
		{
			return null;
		}
		// A stored source blocks anything not strictly higher in priority, even when it has
		// finished but Tick has not yet cleared it.
		if (!CanPlay(audioID))
		{
			return null;
		}
		SAEffect effect = null;
		switch (audioID)
		{
		case VoiceEffect.uniqueCall:
			effect = _uniqueCall;
			// The name-saying mouth animation starts before the clip is played and does not depend
			// on the clip lookup below.
			SayNameMouthAnimation();
			break;
		case VoiceEffect.annoyedGrunt:
			effect = _hub.annoyedGrunt;
			break;
		case VoiceEffect.anticipation:
			effect = _hub.anticipation;
			break;
		case VoiceEffect.dislike:
			effect = _hub.dislike;
			break;
		case VoiceEffect.disgusted:
			effect = _hub.disgusted;
			break;
		case VoiceEffect.eating:
			effect = _hub.eating;
			break;
		case VoiceEffect.feelNice:
			effect = _hub.feelNice;
			break;
		case VoiceEffect.feelReallyNice:
			effect = _hub.feelNice;
			break;
		case VoiceEffect.happyEvolution:
			effect = _hub.happyEvolution;
			break;
		case VoiceEffect.hurtGrunt:
			effect = _hub.hurtGrunt;
			break;
		case VoiceEffect.jumpGrunt:
			effect = _hub.jumpGrunt;
			break;
		case VoiceEffect.puke:
			effect = _hub.puke;
			break;
		case VoiceEffect.singing:
			effect = _hub.singing;
			break;
		case VoiceEffect.surprised:
			effect = GetSurprisedEffect();
			break;
		case VoiceEffect.powerup:
			effect = _hub.powerup;
			break;
		case VoiceEffect.tickledLaugh:
			effect = _hub.tickledLaugh;
			break;
        case VoiceEffect.yummy:
            effect = _hub.yummy;
			break;
		default:
			throw new System.ArgumentOutOfRangeException();
		}
		// Only reached when the new effect outranks the current one or nothing is stored, so
		// fading here hands the voice over to the new sound.
		if (_currentlyPlaying != null)
		{
			_currentlyPlaying.FadeOut(0.1f);
		}
		_curPriority = GetPriority(audioID);
		_lastStartTime = Time.time;
		// Seedlings get a random drop of up to 0.3 on every play. For example, a base pitch of 1.2
		// plays between 0.9 and 1.2.
		float pitch = _pitch + ((!IsSeedling) ? 0f : Random.Range(-0.3f, 0f));
		_currentlyPlaying = AudioManager.PlayEffect(effect, _mouthTransform.position, Volume, pitch);
        _isAnimatingMouth = false;
        if (_mouth != null && _currentlyPlaying != null && _currentlyPlaying.Source != null && _currentlyPlaying.Source.clip != null)
        {
            // The mouth animation is looked up by the clip's name, and 0 means the clip has no
            // mouth animation.
            int mouthAnimationForVoice = GameManager.Instance.voiceToMouthAnimationBlueprint.MouthAnimationForVoice(_currentlyPlaying.Source.clip.name);
            if (mouthAnimationForVoice != 0)
            {
				_isAnimatingMouth = true;
                _mouth.AnimateID(mouthAnimationForVoice, true);
            }
        }
		return _currentlyPlaying;
	}

	public void SayNameMouthAnimation()
	{
       // Uses Unity's object truthiness, so a destroyed mouth component also skips the animation.
       if (!_mouth)
       {
           return;
       }
		// Plant types not listed here play no name animation.
		switch (_plantID)
		{
		case PlantTypeID.FernSkeletonFork:
		case PlantTypeID.FernHorsetail:
		case PlantTypeID.FernAmaumau:
		case PlantTypeID.FlowerCactus:
			_mouth.animator.Play("MouthSayName01");
			break;
		case PlantTypeID.AlgaeWaterMelonSnow:
		case PlantTypeID.MossGlittering:
		case PlantTypeID.FernAutumn:
		case PlantTypeID.FlowerLily:
		case PlantTypeID.FlowerOrchid:
			_mouth.animator.Play("MouthSayName02");
			break;
		case PlantTypeID.FernJapanese:
		case PlantTypeID.FernMaidenHair:
		case PlantTypeID.FlowerThistle:
		case PlantTypeID.FlowerDaisy:
			_mouth.animator.Play("MouthSayName03");
			break;
		case PlantTypeID.AlgaeSeaLettuce:
		case PlantTypeID.AlgaeMarimo:
		case PlantTypeID.MossPeat:
		case PlantTypeID.MossHypnum:
		case PlantTypeID.MossRedBog:
		case PlantTypeID.TreeBaobab:
		case PlantTypeID.TreeWillow:
		case PlantTypeID.TreeCoconut:
		case PlantTypeID.TreeBamboo:
		case PlantTypeID.FlowerLupine:
		case PlantTypeID.FlowerSun:
		case PlantTypeID.FlowerPassion:
			_mouth.animator.Play("MouthSayName04");
			break;
		case PlantTypeID.MossAndreaea:
		case PlantTypeID.TreePine:
		case PlantTypeID.TreeLarch:
		case PlantTypeID.FlowerDandelion:
		case PlantTypeID.FlowerRafflesia:
		case PlantTypeID.TreeYucca:
			_mouth.animator.Play("MouthSayName05");
			break;
		case PlantTypeID.FernOstrich:
		case PlantTypeID.TreeOak:
		case PlantTypeID.FlowerDrosera:
			_mouth.animator.Play("MouthSayName06");
			break;
		}
	}

	private bool CanPlay(VoiceEffect effect)
	{
		if (_currentlyPlaying == null)
		{
			return true;
		}
		// The comparison is strict, so an effect of equal priority cannot replace the stored one.
		// For example, surprised (2) replaces a playing eating (1), but eating is rejected while
		// surprised plays.
		return GetPriority(effect) > _curPriority;
	}

	private int GetPriority(VoiceEffect effect)
	{
		// The ranking is powerup 4, happyEvolution 3, surprised 2, and every other effect 1.
		switch (effect)
		{
		case VoiceEffect.powerup:
			return 4;
		case VoiceEffect.surprised:
			return 2;
		default:
			if (effect != VoiceEffect.happyEvolution)
			{
				return 1;
			}
			return 3;
		}
	}

	private SAEffect GetSurprisedEffect()
	{
		// Grumpy and Mischievous characters get the scared variant; every other personality gets
		// the happy one.
		switch (_personality)
		{
		case PersonalityType.Grumpy:
		case PersonalityType.Mischievous:
			return _hub.surprisedScared;
		default:
			return _hub.surprisedHappy;
		}
	}
}
