using UnityEngine;

public class CharacterLeg : MonoBehaviour
{
}
