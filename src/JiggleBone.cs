using UnityEngine;

public class JiggleBone : MonoBehaviour
{
}
