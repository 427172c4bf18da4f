namespace Support {

/// <summary>
/// The request passed to PollingCache.RevalidateLicense for its licence context, with the kind and
/// help links shown to the user. None of them decides validity.
/// </summary>
internal sealed class LicenseChallenge {
	internal readonly PollingCache License;
	internal LicenseChallenge(PollingCache license) {
		License = license;
	}
	internal LicenseKind Kind { get; set; }
	internal string HelpLink { get; set; }
	internal string LinkData { get; set; }
}
}
