/// <summary>
/// Four modes: FullRandom, RandomButKeepSegmentSynced, VerticalOffset and Individual.
/// </summary>
public enum EyePlaybacksMode
{
	FullRandom,
	RandomButKeepSegmentSynced,
	VerticalOffset,
	Individual
}
