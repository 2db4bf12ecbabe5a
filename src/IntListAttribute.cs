using UnityEngine;

/// <summary>
/// Shows an int field in the editor as a choice of named values.
/// </summary>
public class IntListAttribute : PropertyAttribute
{
	public string[] names;
	public int[] values;

	public IntListAttribute(string[] names, int[] values)
	{
		this.names = names;
		this.values = values;
	}
}
