namespace Support.Merging {

/// <summary>
/// The bit-inverted list of assemblies merged into this one as resources. This build merges nothing,
/// so the list is empty.
/// </summary>
internal static class MergedAssemblyList {
	internal static string Names {
		get { return string.Empty; }
	}
}
}
