/// <summary>
/// Handler type for events that pass along a single TemporaryFollow.
/// </summary>
public delegate void OnTemporaryFollowEvent(TemporaryFollow temporaryFollow);
