/*
 * Asset that wraps a single breed constraints container so it can be created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Blueprints/Breed Constraints")]
public class BreedConstraintsBlueprint : Blueprint
{
	public BreedConstraintsContainer breedConstraints;
}
