/// <summary>
/// The eye part that CharacterPlant looks up among its subcomponents; the eyes themselves are
/// accessories on the eye attachment points.
/// </summary>
public class CharacterEye : CharacterSubcomponent
{
}
