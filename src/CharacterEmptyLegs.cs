/*
 * Declares a CharacterLegs subtype that adds no members of its own.
 */
using UnityEngine;

public class CharacterEmptyLegs : CharacterLegs
{

}
