namespace Support {

/// <summary>
/// Status of the licence context. Validated is not the default value, so an unset status never reads
/// as validated.
/// </summary>
internal enum LicenseStatus {
	kStatusExpired = 1,
	kStatusLicenseFileNotFound,
	kStatusValidated,
}
}
