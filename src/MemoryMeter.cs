/*
 * Turns this object about Z like a gauge needle to show managed memory use. A coroutine samples
 * the ratio of Mono used size to Mono heap size every `frequency` seconds. Update eases the
 * rotation toward that ratio with a cosine wobble.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Profiling;

public class MemoryMeter : MonoBehaviour
{

    public float frequency = 0.5f;//The update frequency of the memory reading
    float accum = 0.0f;
    int frames = 0;
    Transform trans;
    float memoryPercent;

    Vector3 org;

    void Start()
    {
        trans = transform;
        org = trans.eulerAngles;
        StartCoroutine(SampleMemory());
    }

    void Update()
    {
        //Sum all frames
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Skipped while the ratio is NaN, which a 0/0 sample produces.
        if(!float.IsNaN(memoryPercent))
        {
            float currentZ;
            {
                var euler = trans.eulerAngles;
                currentZ = euler.z;
            }

            var pulse = Mathf.Cos(Time.time * Mathf.Lerp(2, 10, memoryPercent)) * 5;
            // 180 degrees spans 0 to 100% use. For example, 50% targets org.z + 90, plus a wobble
            // of up to 5 degrees that speeds up as use grows.
            var desiredZ = org.z + 180 * memoryPercent + pulse;

            // DeltaAngle gives the signed shortest turn. A negative turn, falling memory, eases at
            // rate 10 and a rise eases at rate 5.
            var delta = Mathf.DeltaAngle(currentZ, desiredZ);

            currentZ = Mathf.LerpAngle(currentZ, desiredZ, (delta < 0 ? 10 : 5) * Time.deltaTime);
            trans.eulerAngles = new Vector3(org.x, org.y, currentZ);
        } 
    }

    IEnumerator SampleMemory()
    {
        for(; ; )
        {
            memoryPercent = (float)Profiler.GetMonoUsedSize() / (float)Profiler.GetMonoHeapSize();

            yield return new WaitForSeconds(frequency);
        }
    }
}
