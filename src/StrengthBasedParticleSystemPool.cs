using System;
using UnityEngine;

/// <summary>
/// A few copies of one strength based particle system, handed out in turn, so that several bursts
/// can play at once.
/// </summary>
[Serializable]
public class StrengthBasedParticleSystemPool
{
	public StrengthBasedParticleSystem particles;
	public int size = 5;

	private StrengthBasedParticleSystem[] _systems;
	private int _next;

	public void Setup(string name)
	{
		_systems = new StrengthBasedParticleSystem[size];
		for (int i = 0; i < size; i++)
		{
			_systems[i] = new StrengthBasedParticleSystem
			{
				particleConfigurations = particles.particleConfigurations,
				strengthToRateModifier = particles.strengthToRateModifier,
				strengthToSpeedModifier = particles.strengthToSpeedModifier,
				strengthToSizeModifier = particles.strengthToSizeModifier,
				strengthToShapeSizeModifier = particles.strengthToShapeSizeModifier
			};
			_systems[i].Setup(name + i);
		}
	}

	public StrengthBasedParticleSystem Get()
	{
		StrengthBasedParticleSystem system = _systems[_next];
		_next = (_next + 1) % _systems.Length;
		return system;
	}
}
