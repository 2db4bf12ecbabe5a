using System;

/// <summary>
/// The nurture effect that makes a plant evolve, and the plant it evolves to.
/// </summary>
[Serializable]
public class EvolutionInfo
{
	public NurtureEffectType trigger;
	public PlantTypeID evolvesTo;
	public Seed.SeedType seed;
}
