using StandIn;
using UnityEngine;
using Xunit;

public class MeterTests : Game
{
    [Fact]
    public void NeedlesTiltWithTheFrameRateAndTheMemoryInUse()
    {
        Engine.AddScene("Meters", () =>
        {
            new GameObject("FPSMeter").AddComponent<FPSMeter>();
            new GameObject("MemoryMeter").AddComponent<MemoryMeter>();
        });
        // Memory in use held through the run, so that it is a good share of what the process holds.
        byte[] inUse = new byte[64 << 20];
        System.Array.Fill(inUse, (byte)1);
        Engine.LoadFirstScene();
        Engine.Run(2f);
        System.GC.KeepAlive(inUse);

        // At 60 frames a second the needle stands 71 degrees (give or take its wobble of 5) off rest.
        float fpsAngle = Object.FindObjectOfType<FPSMeter>().transform.eulerAngles.z;
        Assert.InRange(fpsAngle, 65f, 77f);
        // 180 degrees for a full heap: off both ends (and its wobble of 5), as the heap is partly used.
        float memoryAngle = Object.FindObjectOfType<MemoryMeter>().transform.eulerAngles.z;
        Assert.InRange(memoryAngle, 6f, 174f);
    }
}
