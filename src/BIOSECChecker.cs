/*
 * Reads the BIOS and embedded-controller release numbers from the registry and checks each against
 * a minimum taken from Config.ini, logging why a check fails. checkBIOSECInformation opens the key
 * once and hands it to checkVersion, first for BIOS and then for EC. Because of the &&, the EC
 * check is skipped once BIOS fails, so one call logs at most one failure.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FWUpdate
{
    /// <summary>
    /// Compares the BIOS and embedded-controller versions that Windows keeps under
    /// HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS with the minimums in Config.ini. A missing
    /// key or value, a lower version, or one that doesn't parse is written to the log.
    /// </summary>
    public class BIOSECChecker
    {
        readonly string sBIOSKey = "HARDWARE\\DESCRIPTION\\System\\BIOS";

        public bool checkBIOSECInformation()
        {
            bool bReturn = false;

            ConfigFile config = new ConfigFile(Application.StartupPath + "\\" + "Config.ini");

            // OpenSubKey returns null instead of throwing when the key is absent, so the null
            // check must come before any read; the using statement disposes the key on both paths.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(sBIOSKey))
            {
                if (key == null)
                {
                    new LogWriter("The registry key HKEY_LOCAL_MACHINE\\" + sBIOSKey + " was not found.");
                }
                else
                {
                    bReturn = checkVersion(key, "BIOS", "BIOSMajorRelease", "BIOSMinorRelease", config.MinBIOSVersion)
                        && checkVersion(key, "EC", "ECFirmwareMajorRelease", "ECFirmwareMinorRelease", config.MinECVersion);
                }
            }

            return bReturn;
        }

        private bool checkVersion(RegistryKey key, string sName, string sMajor, string sMinor, string sMinimum)
        {
            Version version;
            Version minimum;

            // A missing value concatenates as empty, so major 1 with no minor gives "1.", which
            // fails to parse. Values 1 and 9 give "1.9". Version compares component by component,
            // so 1.10 is higher than 1.9.
            if (!Version.TryParse(key.GetValue(sMajor) + "." + key.GetValue(sMinor), out version))
            {
                new LogWriter("The " + sName + " version cannot be read from " + sMajor + " and " + sMinor + ".");
                return false;
            }
            if (!Version.TryParse(sMinimum, out minimum))
            {
                new LogWriter("The minimum " + sName + " version in Config.ini is not valid: " + sMinimum);
                return false;
            }
            if (version < minimum)
            {
                new LogWriter("The " + sName + " version " + version + " is lower than the required " + minimum + ".");
                return false;
            }

            return true;
        }
    }
}
