/// <summary>
/// Marks an object that UpdateManager drives. It gets the calls of the interfaces below that it
/// implements.
/// </summary>
public interface IUpdateManaged
{
}

public interface ISetuppable
{
	void Setup();
}

public interface ILateSetuppable
{
	void LateSetup();
}

public interface ITickable
{
	void Tick();
}

public interface ILateTickable
{
	void LateTick();
}

public interface IFixedTickable
{
	void FixedTick();
}
