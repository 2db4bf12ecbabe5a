/// <summary>
/// A record of the application data file.
/// </summary>
public interface ISaveable
{
	void Write(System.IO.BinaryWriter writer);

	void Read(System.IO.BinaryReader reader, int version);
}
