using System;

[Serializable]
public class AnimatorStateMetadata
{
    //Group where animStateID belongs to
    [NonSerialized]
    public int animGroupID;
    
    //ID of anim state
    public int nameHash;

    //Should the anim transition automatically to next state if there is one defined?
    public bool hasAutoTransition;
    
    //Can the anim be interrupted with an anim from a different group?
    public bool hasInterruptTransition;
}
