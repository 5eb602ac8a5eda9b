/*
 * Adds to System.Version the same major, minor, build ordering check that ComputerInfo uses. Major
 * decides first, then minor, and build only when both tie, so 10.0.5 meets (10, 0, 5) but not (10,
 * 1, 0).
 */
using System;

namespace ElraRia
{
    public static class VersionComparator {
        public static bool IsEqualOrAboveVersion(this Version version, int major, int minor, int build) {
            if(version.Major > major) {
                return true;
            }
            if(version.Major < major) {
                return false;
            }

            if(version.Minor > minor) {
                return true;
            }
            if(version.Minor < minor) {
                return false;
            }

            return version.Build >= build;
        }
    }
}
