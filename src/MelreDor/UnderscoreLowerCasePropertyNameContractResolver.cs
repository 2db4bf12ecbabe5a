/*
 * Json.NET contract resolver that renames serialized properties through
 * ServiceUtils.PascalToUnderscoreCase.
 */
namespace MelreDor
{
	using Newtonsoft.Json.Serialization;

	public class UnderscoreLowerCasePropertyNameContractResolver : DefaultContractResolver
	{
		/// <summary>
		/// Passing true makes the base resolver share its contract cache across instances.
		/// </summary>
		public UnderscoreLowerCasePropertyNameContractResolver()
			: base(true) { }

		protected override string ResolvePropertyName(string propertyName)
		{
			return ServiceUtils.PascalToUnderscoreCase(propertyName);
		}
	}
}
