/*
 * Asset holding per-state metadata for one animator, looked up by state name or by state name
 * hash.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class AnimatorMetadata : ScriptableObject
{
    public string animatorName;

    public List<AnimatorStateMetadata> stateMetadata;

    public AnimatorStateMetadata GetAnimatorStateMetadata(string name)
    {
        // Hashes the name with Animator.StringToHash so it can be compared with the stored
        // nameHash values.
        return this.GetAnimatorStateMetadata(Animator.StringToHash(name));
    }

    public AnimatorStateMetadata GetAnimatorStateMetadata(int nameHash)
    {
        for (int i = 0; i < this.stateMetadata.Count; i++)
        {
            AnimatorStateMetadata animatorStateMetadata = this.stateMetadata[i];
            if (animatorStateMetadata.nameHash == nameHash)
            {
                return animatorStateMetadata;
            }
        }
        // The scan is linear and the first matching entry wins; the result is null when no state
        // has the hash.
        return null;
    }
}
