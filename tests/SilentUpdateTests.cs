/*
 * Runs the program end to end through run.sh in a fresh copy of the stubs and bin folders and
 * checks its exit codes and output. Start builds one shell command: it copies the folders, applies
 * a change such as deleting, truncating or un-executing a file, and passes environment settings.
 * The last test calls TestRun.Host to check how register values map to edition codes.
 */
using Xunit;

namespace FWUpdate.Tests
{
    /// <summary>
    /// FWUpdate.exe started by stubs/run.sh as the README starts it, from a copy of stubs/ and of the
    /// build, so that a test may change a stand-in file.
    /// </summary>
    public class SilentUpdateTests
    {
        private static int Start(string sArgument, out string sOutput, string sChange = "true", params string[] sSettings)
        {
            string sCopy = TestRun.NewFolder();
            string[] settings = new string[sSettings.Length + 1];
            // The caller's settings move up one place so that COPY always comes first.
            sSettings.CopyTo(settings, 1);
            settings[0] = "COPY=" + sCopy;
            // The default change, "true", is a shell command that does nothing and keeps the &&
            // chain intact.
            return TestRun.Shell("mkdir -p \"$COPY\" && cp -r stubs bin \"$COPY\" && cd \"$COPY/stubs\" && " + sChange + " && FWUPDATE_RUN=\"$COPY/run\" sh run.sh " + sArgument,
                out sOutput, settings);
        }

        [Fact]
        public void SilentUpdateFlashesTheCorporateImage()
        {
            string sOutput;
            Assert.Equal(0, Start("/silent", out sOutput));
            Assert.Contains("run\\ME_Corporate.bin", sOutput);
            Assert.Contains("OEMID: 00000000-0000-0000-0000-000000000003", sOutput);
            Assert.Contains("FW Update completed successfully", sOutput);
            Assert.Contains("Resetting the AIS register", sOutput);
        }

        /// <summary>
        /// Each row gives the expected exit code, the argument, a shell change made in the copied
        /// stubs folder and optional environment settings. An empty image or a flasher that cannot
        /// run gives 1. An info tool that cannot run gives 5, as the unknown edition does.
        /// </summary>
        [Theory]
        [InlineData(2, "/update", "true")]
        [InlineData(4, "/silent", "rm SusBde.bat")]
        [InlineData(3, "/silent", "true", "FWUPDATE_BIOS=1.9")]
        [InlineData(20, "/silent", "echo 24 > power_supply/BAT0/capacity")]
        [InlineData(5, "/silent", "true", "FWUPDATE_FWSTS3=0x00000050")]
        [InlineData(1, "/silent", ": > ME_Corporate.bin")]
        [InlineData(1, "/silent", "chmod -x FWFlash64.exe")]
        [InlineData(5, "/silent", "chmod -x MEFWInfo64.exe")]
        public void SilentUpdateErrorCodes(int iCode, string sArgument, string sChange, params string[] sSettings)
        {
            string sOutput;
            Assert.Equal(iCode, Start(sArgument, out sOutput, sChange, sSettings));
            Assert.DoesNotContain("Unhandled Exception", sOutput);
        }

        [Fact]
        public void EditionComesFromTheNinthCharacterOfRegister3()
        {
            string sOutput;
            // 0x00000050 is also the FWUPDATE_FWSTS3 value that makes the silent run above return
            // 5, since it maps to edition 1.
            Assert.True(TestRun.Host(out sOutput, "edition", "0x00000020", "0x00000030", "0x00000050", "''") == 0, sOutput);
            Assert.Contains("0x00000020 => 2 MEFW SKU: Consumer", sOutput);
            Assert.Contains("0x00000030 => 3 MEFW SKU: Corporate", sOutput);
            Assert.Contains("0x00000050 => 1 MEFW SKU: Unknown", sOutput);
            Assert.Contains(" => 0 MEFW SKU: Error", sOutput);
        }
    }
}
