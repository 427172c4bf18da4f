namespace Support {
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// Licence provider of the editor controls. ActivateRuntimeLicense(Type, PollingCache) checks the
/// context's licence and registers the context for the type; GetLicense hands it back to LicenseManager.
/// </summary>
internal sealed class DataGridViewDateTimePickerLicenseProvider : LicenseProvider {
	private static Assembly runtimeLicenseAssembly;
	private static readonly Hashtable activated = new Hashtable();

	// Saved runtime licence keys (an application's .licenses resource) are read from this assembly;
	// null reads them from the entry assembly.
	internal static void ActivateRuntimeLicense(Assembly assembly) {
		runtimeLicenseAssembly = assembly;
	}

	internal static void ActivateRuntimeLicense(Type type, PollingCache license) {
		bool valid;
		try {
			// With neither a code nor a licence file, the saved runtime licence key is the source.
			if (license.eStatus == LicenseStatus.kStatusLicenseFileNotFound) {
				string saved = LicenseManager.CurrentContext.GetSavedLicenseKey(type, runtimeLicenseAssembly);
				if (!CodecHelper.IsNullOrEmpty(saved)) license.licenseCode = saved;
			}
			valid = license.IsLicenseValid();
		} catch (Exception) {
			valid = false;
		}
		license.eValidationStatus = valid ? LicenseStatus.kStatusValidated : license.eStatus;
		// At design time this stores the validated key for the application's .licenses resource.
		if (valid) LicenseManager.CurrentContext.SetSavedLicenseKey(type, license.LicenseKey);
		lock (activated) {
			activated[type] = license;
		}
	}

	// The context is returned even when not validated, but only to a check made for an instance that
	// allows exceptions (GetLicense's own), which then throws its own LicenseException.
	public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
		PollingCache license;
		lock (activated) {
			license = activated[type] as PollingCache;
		}
		if (license == null) return null;
		if (license.eValidationStatus != LicenseStatus.kStatusValidated && (instance == null || !allowExceptions)) return null;
		return new LicenseValidationResult(license);
	}
}
}
