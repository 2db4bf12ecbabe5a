/*
 * Covers the engine layer the game is built on: touch routing by receiver priority, and retained
 * touch states that follow a finger and are reused once unretained. It also covers the update
 * manager's Setup, LateSetup and Tick order, strength-driven particle systems, squash-and-stretch
 * under paused time and the rotation alignment check. Small nested test types act as receivers and
 * tickables and record what they are given.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

public class FrameworkTests : Game
{
    /// <summary>
    /// Touch receiver whose priority and acceptance are set by the test. Each touch it gets is
    /// recorded and starts a retained pan state set up from that touch.
    /// </summary>
    private class Receiver : ITouchReceiver
    {
        public int priority;
        public bool accepts = true;
        public PanState panState;
        public readonly List<STTouch> received = new List<STTouch>();

        public int GetTouchPriority()
        {
            return priority;
        }

        public bool ShouldReceiveTouch(STTouch touch)
        {
            return accepts;
        }

        public void ReceiveTouch(STTouch touch)
        {
            received.Add(touch);
            // The acquired state stays with this receiver until it is unretained, which lets the
            // retained-state test follow it.
            panState = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
            panState.Setup(touch, null);
        }
    }

    /// <summary>
    /// Logs each lifecycle call by name so the order can be compared.
    /// </summary>
    private class Recorder : UpdateManagedBehaviour, ISetuppable, ILateSetuppable, ITickable
    {
        public readonly List<string> calls = new List<string>();

        public void Setup()
        {
            calls.Add("Setup");
        }

        public void LateSetup()
        {
            calls.Add("LateSetup");
        }

        public void Tick()
        {
            calls.Add("Tick");
        }

        protected override void Destroy()
        {
        }
    }

    /// <summary>
    /// A plain class, not a component, added to the update manager by hand and counting its ticks.
    /// </summary>
    private class PlainTicker : IUpdateManaged, ITickable
    {
        public int ticks;

        public void Tick()
        {
            ticks++;
        }
    }

    private Receiver AddReceiver(int priority, bool accepts)
    {
        Receiver receiver = new Receiver { priority = priority, accepts = accepts };
        TouchSystem.AddTouchReceiver(receiver);
        return receiver;
    }

    [Fact]
    public void TouchGoesToTheHighestPriorityReceiverThatAcceptsIt()
    {
        Engine.AddScene("Touch", () => { });
        Engine.LoadFirstScene();
        Receiver low = AddReceiver(1, true);
        Receiver high = AddReceiver(6, true);
        Receiver highest = AddReceiver(9, false);
        // Priority 9 refuses, so the touch falls to 6, and 1 gets nothing because a touch goes to
        // only one receiver.
        Engine.Tap(new Vector2(100f, 100f), 0.1f);
        Engine.Run(0.5f);
        Assert.Single(high.received);
        Assert.Empty(low.received);
        Assert.Empty(highest.received);

        high.accepts = false;
        // Tapped at 0.6 seconds, after the earlier run has ended, so it is a new touch. With 6 now
        // refusing too, it reaches 1.
        Engine.Tap(new Vector2(100f, 100f), 0.6f);
        Engine.Run(0.5f);
        Assert.Single(low.received);
        Assert.Single(high.received);
    }

    [Fact]
    public void RetainedStateFollowsItsFingerUntilReleasedAndIsGivenOutAgainOnceUnretained()
    {
        Engine.AddScene("Touch", () => { });
        Engine.LoadFirstScene();
        Receiver receiver = AddReceiver(1, true);
        // The drag goes from x 100 to 300, starting at 0.1 seconds; at 0.4 seconds the finger is
        // still partway.
        Engine.Drag(new Vector2(100f, 100f), new Vector2(300f, 100f), 0.1f);
        Engine.Run(0.4f);
        PanState state = receiver.panState;
        Assert.True(state.IsHeld());
        Assert.InRange(state.CurrentTransformedPosition.x, 150f, 299f);
        // A second acquire while the first state is retained must hand out a different instance.
        PanState other = SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>();
        Assert.NotSame(state, other);
        other.Unretain();

        Engine.Run(0.4f);
        Assert.True(state.IsReleased());
        Assert.Equal(300f, state.CurrentTransformedPosition.x);
        // Translation is end minus start: 300 - 100 = 200.
        Assert.Equal(200f, state.GetTranslation().x);

        state.Unretain();
        // Once unretained, the same instance is given out again.
        Assert.Same(state, SingleBehaviour<TouchSystem>.Instance.AcquireRetainedTouchState<PanState>());
    }

    [Fact]
    public void SetupAndLateSetupComeBeforeTheFirstTickAndRemovedObjectsStopTicking()
    {
        PlainTicker plain = new PlainTicker();
        Engine.AddScene("Update", () =>
        {
            new GameObject("Recorder").AddComponent<Recorder>();
            // The plain ticker is added by hand, while the recorder is a component created in the
            // scene.
            UpdateManager.Add(plain);
        });
        Engine.LoadFirstScene();
        Engine.Run(0.05f);
        Recorder recorder = Object.FindObjectOfType<Recorder>();
        // 0.05 seconds is three frames at sixty steps a second, the rate the watering test relies
        // on. Setup and LateSetup run once each, both before the first Tick.
        Assert.Equal(new[] { "Setup", "LateSetup", "Tick", "Tick", "Tick" }, recorder.calls);

        UpdateManager.Remove(plain);
        Engine.Run(0.05f);
        // After removal, the count stays at three.
        Assert.Equal(3, plain.ticks);
    }

    [Fact]
    public void StrengthPlayedWithoutSetupMakesItsSystemsAndBlendsEachNestedSystemOnce()
    {
        ParticleSystem prefab = new GameObject("Prefab").AddComponent<ParticleSystem>();
        ParticleSystem child = new GameObject("Child").AddComponent<ParticleSystem>();
        child.transform.parent = prefab.transform;
        new GameObject("Grandchild").AddComponent<ParticleSystem>().transform.parent = child.transform;
        // Play is called with no setup beforehand.
        StrengthBasedParticleSystem particles = new StrengthBasedParticleSystem
        {
            particleConfigurations = new[] { new ParticleSystemConfiguration { particleSystemPrefab = prefab, customStartColor = new Color(0f, 0f, 0f, 1f), colorBlendAmount = 0.5f, optionalEmissionRateCurve = new AnimationCurve() } },
            strengthToRateModifier = new AnimationCurve(),
            strengthToSpeedModifier = new AnimationCurve(),
            strengthToSizeModifier = new AnimationCurve(),
            strengthToShapeSizeModifier = new AnimationCurve()
        };
        particles.Play(1f);

        // Prefab, child and grandchild make three systems, each made once.
        ParticleSystem[] systems = particles.transform.GetComponentsInChildren<ParticleSystem>();
        Assert.Equal(3, systems.Length);
        // White blended halfway toward the black custom colour gives grey 0.5; a nested system
        // blended twice would come out darker.
        Assert.All(systems, system => Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), system.main.startColor.color));
    }

    [Fact]
    public void SquashAndStretchKeepsItsScaleWhileTimeIsPaused()
    {
        Engine.AddScene("Update", () =>
        {
            SquashAndStretch scaler = new GameObject("Scaler").AddComponent<SquashAndStretch>();
            // The two curves run opposite ways, from -0.2 to 0.2 and from 0.2 to -0.2, so length
            // and thickness wobble against each other.
            scaler.lengthWobble = new AnimationCurve(new Keyframe(0f, -0.2f), new Keyframe(1f, 0.2f));
            scaler.thicknessWobble = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(1f, -0.2f));
        });
        Engine.LoadFirstScene();
        Engine.Run(0.1f);
        // A time scale of zero pauses time for the middle tenth of a second.
        Time.timeScale = 0f;
        Engine.Run(0.1f);
        Time.timeScale = 1f;
        Engine.Run(0.1f);
        // After the pause and a tenth of a second of resumed time, the scale is expected to be
        // exactly one.
        Assert.Equal(Vector3.one, Object.FindObjectOfType<SquashAndStretch>().transform.localScale);
    }

    [Fact]
    public void RotationsWithinTenDegreesOfAMultipleOfNinetyAreAligned()
    {
        // Each angle is 5 degrees from a multiple of 90 (85 and 95 from 90, -5 from 0), so the
        // vector counts as aligned. 105 is 15 degrees off and does not.
        Assert.False(new Vector3(85f, -5f, 95f).IsNonAlignedRotation());
        Assert.True(new Vector3(0f, 0f, 105f).IsNonAlignedRotation());
    }
}
