// Stand-in for the hidden string pool. The strings that the code reads through GetString are not part
// of these sources and are not recovered here: every id reads as a placeholder, "#" followed by the id.
namespace Support {

/// <summary>
/// Returns "#" + id for every id (e.g. "#5064"); never null, never throws.
/// </summary>
internal static class StringTable {
	internal static string GetString(int id) {
		return "#" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}
}
}
