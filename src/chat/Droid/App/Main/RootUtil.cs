/*
 * Reports whether the device looks rooted. It returns true as soon as one of three checks
 * succeeds, in this order: test-keys in the build tags, a Superuser app or su binary at one of the
 * fixed paths, or the which command printing a path for su.
 */
using System;
using Java.IO;
using Java.Lang;

namespace chat.Droid.App.Main {
    class RootUtil {
        internal static bool IsDeviceRooted() {
            return IsBuildTagContainsTestKeys() || IsRootAppsAndUserInstalled() || IsRootingProgramsInstalled();
        }

        private static bool IsBuildTagContainsTestKeys() {
            return Android.OS.Build.Tags.Contains("test-keys");
        }

        private static bool IsRootAppsAndUserInstalled() {
            // Any one of these paths existing is enough to return true.
            string[] paths = {"/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su", "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"};
            foreach (string path in paths) {
                if (new File(path).Exists()) 
                    return true;
            }

            return false;
        }

        private static bool IsRootingProgramsInstalled() {
            Process process = null;
            try {
                // Runs which su and waits for it to exit; a first output line that is not null
                // means su was found.
                process = Runtime.GetRuntime().Exec(new string[] { "/system/xbin/which", "su" });
                process?.WaitFor();

                BufferedReader @in = new BufferedReader(new InputStreamReader(process.InputStream));
                return @in.ReadLine() != null;
            } catch (Throwable) {
                return false;
            } finally {
                process?.Destroy();
            }
        }
    }
}
