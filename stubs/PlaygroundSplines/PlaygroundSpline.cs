using UnityEngine;

namespace PlaygroundSplines
{
	public class PlaygroundSpline : MonoBehaviour
	{
	}
}
