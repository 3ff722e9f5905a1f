using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace FWUpdate.Tests
{
    public class WizardTests
    {
        [Fact]
        public void UpdateButtonRunsTheFlasherForTheDetectedEditionIntoTxtStatus()
        {
            string sOutput;
            Assert.True(TestRun.Host(out sOutput, "update", "0x00000020") == 0, sOutput);
            // Only the text after "txtStatus:" is searched, so the flasher's lines must reach the
            // box, not just the output.
            string sStatus = sOutput.Substring(sOutput.IndexOf("txtStatus:"));
            Assert.Contains("\\ME_Consumer.bin", sStatus);
            Assert.Contains("OEMID: 00000000-0000-0000-0000-000000000002", sStatus);
            Assert.Contains("FW Update: [ 100% ] Do not Interrupt", sStatus);
            Assert.Contains("FW Update completed successfully", sStatus);
            Assert.Contains("ExitApplication: 0", sOutput);
            // This line comes from outside txtStatus, because SusBde.bat runs without its output
            // shown.
            Assert.Contains("Resetting the AIS register", sOutput);
        }

        [Theory]
        [InlineData("update", "FWFlash64.exe", "MessageBoxForm", 1)]
        [InlineData("next", "FwDetect.exe", "MessageBoxForm frmMain", 20)]
        public void ToolThatCannotStartIsAnErrorThatEndsThePage(string sPage, string sTool, string sClosed, int iCode)
        {
            string sOutput;
            Assert.True(TestRun.Host(out sOutput, sPage, "0x00000030", sTool) == 0, sOutput);
            // The trailing newline makes the list exact, so no further form was closed after
            // these.
            Assert.Contains("Closed: " + sClosed + Environment.NewLine, sOutput);
            Assert.Contains("ExitApplication: " + iCode, sOutput);
        }

        /// <summary>
        /// Capacity 24 fails and 25 passes, so 25% itself is enough. A null capacity creates no
        /// BAT0 folder.
        /// </summary>
        [Theory]
        [InlineData("1", null, null, false, "System battery is not installed in the system.")]
        [InlineData("1", "80", "Unknown", false, "System battery status is unknown.")]
        [InlineData("1", "24", "Discharging", false, "System battery power is less than 25% (Charge Percentage = 24%).")]
        [InlineData("1", "25", "Discharging", true, "")]
        [InlineData("0", "80", "Charging", false, "Connect the AC adapter to the system.")]
        public void PowerPageChecksACAndBattery(string sOnline, string sCapacity, string sStatus, bool bPasses, string sMessage)
        {
            string sFolder = TestRun.NewFolder();
            Directory.CreateDirectory(Path.Combine(sFolder, "AC"));
            File.WriteAllText(Path.Combine(sFolder, "AC", "type"), "Mains\n");
            File.WriteAllText(Path.Combine(sFolder, "AC", "online"), sOnline + "\n");
            if (sCapacity != null)
            {
                Directory.CreateDirectory(Path.Combine(sFolder, "BAT0"));
                File.WriteAllText(Path.Combine(sFolder, "BAT0", "type"), "Battery\n");
                File.WriteAllText(Path.Combine(sFolder, "BAT0", "capacity"), sCapacity + "\n");
                File.WriteAllText(Path.Combine(sFolder, "BAT0", "status"), sStatus + "\n");
            }
            Environment.SetEnvironmentVariable("FWUPDATE_POWER_SUPPLY", sFolder);
            try
            {
                // GetPowerStatus is private. Its out message comes back in parameters[0] after
                // Invoke.
                object[] parameters = { null };
                using (frmPowerWarn page = new frmPowerWarn())
                {
                    bool bResult = (bool)typeof(frmPowerWarn).GetMethod("GetPowerStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, parameters);
                    Assert.Equal(bPasses, bResult);
                }
                Assert.Contains(sMessage, (string)parameters[0]);
            }
            finally
            {
                // Cleared in finally so that a failing row leaves no variable set for later tests.
                Environment.SetEnvironmentVariable("FWUPDATE_POWER_SUPPLY", null);
            }
        }
    }
}
