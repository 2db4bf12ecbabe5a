/*
 * Scene audio hub for the water tank, with hose, bucket fill, drain and splash sounds grouped
 * under inspector headers. Each group pairs one-shot effects with looping sounds, and the drain
 * has separate start, on, loop and end parts.
 */
using UnityEngine;

public class WaterTankAudioHub : SceneAudioHub
{
    [Header("Hose")]
    public SAEffect waterHoseOnClick;

    public SALoop waterHoseOnLoop;

    public SAEffect waterHoseOffClick;

    public SAEffect waterHoseOff;

    public SALoop waterSprayPlant;
    
    [Header("Fill")]
    public SAEffect waterBucketFillEnd;

    public SALoop waterBucketFill;
    
    [Header("Drain")]

    public SAEffect waterDrainStart;

    public SAEffect waterDrainOn;

    public SALoop waterDrainLoop;

    public SAEffect waterDrainEnd;

    [Header("Splashes")]

    public SAEffect waterSplash;

    public SALoop watermovement;
}
