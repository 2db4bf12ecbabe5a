/*
 * Stores a serialized ServiceMode, set to Local when the component is reset.
 */
namespace MelreDor
{
	using UnityEngine;

	public class ServiceOptions : MonoBehaviour
	{
		[SerializeField]
		public ServiceMode Mode;

		private void Reset()
		{
			Mode = ServiceMode.Local;
		}
	}
}
