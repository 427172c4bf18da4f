namespace Support {

/// <summary>
/// Kind of licence named by a LicenseChallenge. A label only: it grants nothing.
/// </summary>
internal enum LicenseKind {
	Evaluation,
}
}
