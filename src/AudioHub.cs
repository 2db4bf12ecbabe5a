/*
 * Scene audio hub holding shared movement, chart, GUI and evolution sounds, plus static shortcuts
 * to the active scene's specialised hubs. SetRefs fills these statics for each scene, and
 * UnsetRefs clears them.
 */
using UnityEngine;

using System;

public class AudioHub : SceneAudioHub
{
	[NonSerialized]
	public static AudioHub general;
	[NonSerialized]
	public static LabAudioHub lab;
	[NonSerialized]
	public static CloningMachineAudioHub cloningMachine;
	[NonSerialized]
	public static CrossBreedAudioHub crossBreed;
	[NonSerialized]
	public static GrowLightAudioHub growLight;
	[NonSerialized]
	public static NutritionAudioHub nutrition;
	[NonSerialized]
	public static WaterTankAudioHub waterTank;
	[NonSerialized]
	public static ChartAudioHub chart;
	
	[Header("Movement sounds")]
	public SALoop plantDirtSkid;
	public SAEffect plantFootstepLight;
	public SAEffect plantFootstepMoist;
	public SAEffect plantFootstepsHeavy;
	public SAEffect plantFootstepsMedium;
	public SAEffect plantFootstepTiny;
	public SAEffect plantFootstepWet;
	public SAEffect plantJump;
	public SAEffect plantLandsHard;
	public SAEffect plantLandsSoft;
	public SAEffect plantLandsSplash;
	public SAEffect plantCollisionHard;
	public SAEffect plantCollisionSoft;
	public SAEffect plantPickUp;
	public SALoop plantRustle;
	public SALoop plantSpeedSwish;
	public SAEffect plantSpit;
	public SAEffect plantThrown;
	public SALoop plantWarmthLoop;
	public SAEffect plantWarmthStart;

	[Header("Chart pulling")]
	public SAEffect chartDown;
	public SAEffect chartDownEnd;
	public SALoop chartPullLoop;
	public SAEffect chartUp;

	[Header("GUI")]
	public SAEffect backButton;
	public SAEffect buttonDown;

	[Header("Evolution")]
	public SAEffect evoAddToChart;
	public SAEffect evoAnticipation;
	public SAEffect evoStartAnticipation;
	public SAEffect evoEvolveJingle;
	public SAEffect evoSeedAppears;
	public SAEffect evoSeedClicked;
	public SAEffect evoSeedPulse;
	public SALoop evoSeedSoaring;
	public SAEffect evoSequence;
	public SAEffect evoTransform;

	public SAEffect plantFart;

	public static void SetRefs()
	{
		// Reads the current scene controller's hub, so this must run once that controller is set;
		// each typed shortcut is filled only when the hub is of that type and is null otherwise.
		SceneAudioHub hub = GameManager.Instance.currentSceneController.audioHub;
		lab = hub as LabAudioHub;
		cloningMachine = hub as CloningMachineAudioHub;
		crossBreed = hub as CrossBreedAudioHub;
		growLight = hub as GrowLightAudioHub;
		nutrition = hub as NutritionAudioHub;
		waterTank = hub as WaterTankAudioHub;
		chart = hub as ChartAudioHub;
		// A null hub throws here rather than at the casts above, since an as cast on null just
		// yields null.
		general = hub.general;
	}

	public static void UnsetRefs()
	{
		// Clears every shortcut, so callers see null until SetRefs runs again for the next scene.
		general = null;
		lab = null;
		cloningMachine = null;
		crossBreed = null;
		growLight = null;
		nutrition = null;
		waterTank = null;
		chart = null;
	}
}
