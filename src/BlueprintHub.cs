/*
 * Generic asset holding a serialized list of blueprints and finding one by the int each reports
 * through GetID.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BlueprintHub<T> : ScriptableObject, IAutomaticBlueprintHub where T : Blueprint, IAutomaticBlueprint
{
    [SerializeField]
    protected List<T> _blueprints = new List<T>();

    public T IDToBlueprint(int id)
    {
        for (int i = 0; i < this._blueprints.Count; i++)
        {
            T blueprint = this._blueprints[i];
            // Null entries, such as unassigned slots in the list, are skipped rather than
            // dereferenced.
            if (blueprint == null)
            {
                continue;
            }
            if (blueprint.GetID() == id)
            {
                return blueprint;
            }
        }
        // Null when no blueprint reports a matching ID.
        return default(T);
    }

    public List<T> GetBlueprints()
    {
        // Returns the live list, so changes made by callers change the hub itself.
        return this._blueprints;
    }
}
