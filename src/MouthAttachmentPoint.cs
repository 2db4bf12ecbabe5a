/// <summary>
/// Mouth slot that keeps its attached accessory cast as a mouth accessory.
/// </summary>
public class MouthAttachmentPoint : AttachmentPoint
{
	public MouthAccessory mouthAccessory;

	public override void OnAttach()
	{
		mouthAccessory = _accessory as MouthAccessory;
	}
}
