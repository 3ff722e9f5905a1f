// Stand-in for the power supply (not part of the product). System.Windows.Forms.SystemInformation.PowerStatus
// throws NotImplementedException under Mono, so when the build is not on Windows this class takes its place
// for the code in namespace FWUpdate. It reads Linux's power-supply folder, /sys/class/power_supply, or the
// folder of the same layout that the environment variable FWUPDATE_POWER_SUPPLY names.
using System;
using System.IO;
using System.Windows.Forms;

namespace FWUpdate
{
    public static class SystemInformation
    {
        public static PowerStatus PowerStatus
        {
            get { return new PowerStatus(Environment.GetEnvironmentVariable("FWUPDATE_POWER_SUPPLY") ?? "/sys/class/power_supply"); }
        }
    }

    /// <summary>
    /// The AC adapter is the supply of type Mains (its file online), the battery the one of type
    /// Battery (its files capacity and status).
    /// </summary>
    public class PowerStatus
    {
        public PowerStatus(string sFolder)
        {
            PowerLineStatus = PowerLineStatus.Unknown;
            BatteryChargeStatus = BatteryChargeStatus.NoSystemBattery;

            foreach (string sSupply in Directory.Exists(sFolder) ? Directory.GetDirectories(sFolder) : new string[0])
            {
                string sType = ReadValue(sSupply, "type");
                int iCapacity;

                if (sType == "Mains")
                {
                    PowerLineStatus = (ReadValue(sSupply, "online") == "1") ? PowerLineStatus.Online : PowerLineStatus.Offline;
                }
                else if (sType == "Battery")
                {
                    string sStatus = ReadValue(sSupply, "status");

                    if (!int.TryParse(ReadValue(sSupply, "capacity"), out iCapacity) || sStatus == "Unknown")
                    {
                        BatteryChargeStatus = BatteryChargeStatus.Unknown;
                        continue;
                    }
                    BatteryLifePercent = iCapacity / 100f;
                    BatteryChargeStatus = (iCapacity > 66) ? BatteryChargeStatus.High : (iCapacity < 5) ? BatteryChargeStatus.Critical : (iCapacity < 33) ? BatteryChargeStatus.Low : 0;
                    if (sStatus == "Charging")
                        BatteryChargeStatus |= BatteryChargeStatus.Charging;
                }
            }
        }

        private static string ReadValue(string sSupply, string sName)
        {
            string sPath = Path.Combine(sSupply, sName);
            return File.Exists(sPath) ? File.ReadAllText(sPath).Trim() : "";
        }

        public PowerLineStatus PowerLineStatus { get; private set; }

        public BatteryChargeStatus BatteryChargeStatus { get; private set; }

        public float BatteryLifePercent { get; private set; }
    }
}
