public enum InfluenceType
{
	/// <summary>
	/// Size is zero, the value an unset field takes.
	/// </summary>
	Size,
	Crookedness,
	BodySize,
	HeadSize,
	MouthSize,
	EyeSize,
	Branchiness,
	Blobbiness,
	AnimationSpeed,
	WalkingSpeed
}
