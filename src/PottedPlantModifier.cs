/// <summary>
/// Base for plant-wide changes; the default Apply does nothing.
/// </summary>
public class PottedPlantModifier {
    /// <summary>
    /// Apply the modifier to Potted plant
    /// </summary>
    public virtual void Apply(PottedPlant pottedPlant) { }
}
