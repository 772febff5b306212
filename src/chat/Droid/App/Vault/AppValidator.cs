/*
 * Wraps PackageManager queries that check another app before handing work to it: whether it is
 * installed, whether its signing fingerprint matches an expected value, and which packages an
 * intent action resolves to. Package lookups and fingerprint reads that throw are reported as
 * false instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using chat.Droid.Framework;
using CalraRen.Chat.Logging;
using Object = Java.Lang.Object;

namespace chat.Droid.App.Vault {
	public class AppValidator {
		private static readonly Logger Log = new Logger(typeof(AppValidator));
		private readonly Context context;

		public AppValidator(Context context) {
			this.context = context;
		}

		public bool IsAppInstalled(string packageName) {
			try {
				// GetPackageInfo throws for a package that is not installed; any exception here
				// means false.
				context.PackageManager.GetPackageInfo(packageName, 0);
			}
			catch {
				return false;
			}
			return true;
		}

		public bool IsAppSignatureValid(string packageName, string expectedFingerprint) {
			// An empty or null expected value never matches, even if the fingerprint read also
			// comes back empty.
			if (string.IsNullOrEmpty(expectedFingerprint)) {
				return false;
			}
			string fingerprint;
			try {
				fingerprint = GetFingerprint(packageName);
			}
			catch {
				return false;
			}
			// Ordinal, case-insensitive comparison, so "AB:CD" matches "ab:cd".
			return !string.IsNullOrEmpty(fingerprint)
				&& string.Equals(fingerprint, expectedFingerprint, System.StringComparison.OrdinalIgnoreCase);
		}
		
		private string GetFingerprint(string packageName) {
			return DraneNex.GetApkSignatureHash(packageName);
		}

		public bool DoesActionResolveToPackageName(string expectedPackageName, string action) {
			var packageNames = GetPackageNamesForAction(action);
			// False when nothing resolves. True only if every resolving activity belongs to the
			// expected package: two activities from that package give true, while one more from
			// any other package gives false.
			return packageNames.Count > 0
				&& packageNames.All(packageName => packageName == expectedPackageName);
		}

		private List<string> GetPackageNamesForAction(string action) {
			var intent = new Intent(action);
			var intentActivities = context.PackageManager.QueryIntentActivities(
				intent,
				PackageInfoFlags.ResolvedFilter
			);
			Log.Debug($"GetPackageNamesForAction: intentActivities = {intentActivities}");
			return intentActivities
				.Select(resolveInfo => resolveInfo.ActivityInfo.ApplicationInfo.PackageName).ToList();
		}

		public bool CanActionBeOpenedSecurely(string action, string packageName) {
			var intent = new Intent(action);
			intent.SetPackage(packageName);
			// The package is set on the intent, so only that package's activities are counted;
			// zero or several matches both give false.
			var intentActivities = context.PackageManager.QueryIntentActivities(intent, 0);
			return intentActivities.Count == 1;
		}
	}
}
