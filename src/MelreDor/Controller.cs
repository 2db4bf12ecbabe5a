namespace MelreDor
{
	using UnityEngine;

	public class Controller
	{
		private static Controller _instance;
		private Settings _settings;

		public static Controller Instance
		{
			get { return _instance ?? (_instance = new Controller()); }
		}

		public NativeBridge Native { get; } = new NativeBridge();

		/// <summary>
		/// The settings tile's component, kept on its own object across scene loads.
		/// </summary>
		public Settings Settings
		{
			get
			{
				if (_settings == null)
				{
					_settings = new GameObject("MelreDorSettings").AddComponent<Settings>();
					Object.DontDestroyOnLoad(_settings.gameObject);
				}
				return _settings;
			}
		}
	}
}
