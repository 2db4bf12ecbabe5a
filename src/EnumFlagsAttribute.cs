using UnityEngine;

/// <summary>
/// Shows an enum field in the editor as a set of flags.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
