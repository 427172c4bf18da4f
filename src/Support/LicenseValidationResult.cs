namespace Support {

/// <summary>
/// The License that DataGridViewDateTimePickerLicenseProvider returns: it carries the licence context.
/// </summary>
internal sealed class LicenseValidationResult : System.ComponentModel.License {
	internal PollingCache licenseState;
	internal LicenseValidationResult(PollingCache state) {
		licenseState = state;
	}
	public override string LicenseKey {
		get { return licenseState.LicenseKey; }
	}
	// The context is shared by every control, so disposing the result leaves it alone.
	public override void Dispose() {}
}
}
