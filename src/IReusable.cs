/// <summary>
/// An object that a ReusePool hands out again once its retain count is back to zero.
/// </summary>
public interface IReusable
{
	void PrepareForRecycle();

	void Retain();

	void Unretain();

	int GetRetainCount();
}
