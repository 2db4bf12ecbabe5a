/// <summary>
/// Takes touches from the TouchSystem: a touch goes to the receiver of the highest priority that
/// should receive it.
/// </summary>
public interface ITouchReceiver
{
	int GetTouchPriority();

	bool ShouldReceiveTouch(STTouch touch);

	void ReceiveTouch(STTouch touch);
}

public enum TouchReceiverTierPriority
{
	Basic = 1
}
