/*
 * Turns this object about Z like a gauge needle to show the frame rate. Update sums per-frame
 * rates and eases the rotation. A coroutine started in Start turns that sum into an average every
 * `frequency` seconds and resets it.
 */
using UnityEngine;
using System.Collections;

public class FPSMeter : MonoBehaviour
{

    public float frequency = 0.5f;//The update frequency of the fps
    float accum = 0.0f;
    int frames = 0;
    Transform trans;
    float fps;

    Vector3 org;

    void Start()
    {
        trans = transform;
        org = trans.eulerAngles;
        StartCoroutine(FPS());
    }

    void Update()
    {
        //Sum all frames
        accum += Time.timeScale / Time.deltaTime;
        // Each frame adds Time.timeScale / deltaTime, its scaled instantaneous rate. FPS() divides
        // this sum by the frame count.
        ++frames;

        // The first coroutine pass runs inside Start with zero frames, so fps is 0/0 = NaN until
        // the next sample.
        if(!float.IsNaN(fps))
        {
            var fpsPercent = Mathf.Clamp01(fps / 60);
            // lerpBack runs from 0.5 at 0 fps to -0.5 at 60 fps or more. The target angle org.z -
            // 142*lerpBack therefore spans -71 to +71 degrees; 30 fps sits at org.z.
            var lerpBack = 0.5f - fpsPercent;

            var backZ = trans.eulerAngles.z;
            {
                // The wobble gets faster and wider as the frame rate rises.
                var pulse = Mathf.Sin(Time.time * Mathf.Lerp(2, 200, fpsPercent)) * Mathf.Lerp(1, 5, fpsPercent);
                backZ = Mathf.LerpAngle(backZ, org.z - 142 * lerpBack + pulse, 20*Time.deltaTime);
                trans.eulerAngles = new Vector3(org.x, org.y, backZ);
            }
        } 
    }

    IEnumerator FPS()
    {
        for(; ; )
        {
            //Update the fps
            fps = accum / frames;

            //Set up vars again
            accum = 0.0f;
            frames = 0;

            yield return new WaitForSeconds(frequency);
        }
    }
}
