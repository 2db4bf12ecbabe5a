namespace MelreDor
{
	using System.Text;

	public static class ServiceUtils
	{
		/// <summary>
		/// "AppList" becomes "app_list"; a run of capitals stays one word, so "URLPath" becomes "url_path".
		/// </summary>
		public static string PascalToUnderscoreCase(string name)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (char.IsUpper(c) && i > 0)
				{
					bool afterLower = char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]);
					bool endsCapitals = char.IsUpper(name[i - 1]) && i + 1 < name.Length && char.IsLower(name[i + 1]);
					if (afterLower || endsCapitals)
					{
						result.Append('_');
					}
				}
				result.Append(char.ToLowerInvariant(c));
			}
			return result.ToString();
		}
	}
}
