/// <summary>
/// Keeps the retain count of a plain pooled object.
/// </summary>
public class Reusable
{
	private int _retainCount;

	public void Retain()
	{
		_retainCount++;
	}

	public void Unretain()
	{
		_retainCount--;
	}

	public int GetRetainCount()
	{
		return _retainCount;
	}
}
