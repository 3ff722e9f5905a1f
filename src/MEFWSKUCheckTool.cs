/*
 * Runs the MEInfo tool named in Config.ini with -fwsts from its constructor and reads the firmware
 * SKU from the captured output. The constructor first checks that the tool exists, and then
 * ExecuteExeSimple appends each output line to sSilentMessage. The constructor then finds the
 * status register line and picks one character from its value. The outcome goes into MainLabel for
 * display and into ExitCode, where 2 and 3 name the two SKUs, 1 an unrecognised value and 0 an
 * error.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;

namespace FWUpdate
{
    public class MEFWSKUCheckTool
    {
        private string sSilentMessage;
        /// <summary>
        /// Never assigned, so it keeps the default 0, and the error paths report ExitCode 0.
        /// </summary>
        private readonly int iError;
        readonly string gLabelMain = "MEFW SKU: ";
        readonly string sConsumer = "Consumer";
        readonly string sCorporate = "Corporate";
        readonly string sUnknown = "Unknown";
        readonly string sError = "Error";
        readonly int iConsumer = 2;
        readonly int iCorporate = 3;
        readonly int iUnknown = 1;
        readonly string sRegister = "FW Status Register3";

        public MEFWSKUCheckTool()
        {
            // Starts as unknown; checkRequiredFiles or the catch below replace it when something
            // fails.
            ExitCode = iUnknown;

            ConfigFile config = new ConfigFile(Application.StartupPath + "\\" + "Config.ini");
            string sRegisterValue = "";
            string sType = "";

            if (checkRequiredFiles())
            {
                ExecuteExeSimple(config.MEInfo, "-fwsts");

                try
                {

                    // sSilentMessage is still null if the tool could not start, so Split throws
                    // here and the catch reports an error.
                    string[] sOutputLines = sSilentMessage.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // Matching ignores case, and the last matching line wins.
                    foreach (string str in sOutputLines)
                    {
                        if (str.ToLower().Contains(sRegister.ToLower()))
                        {
                            sRegisterValue = str.Replace(sRegister, "").Trim();

                        }

                    }

                    // Keeps only letters and digits, so a value such as ': 0x00000020' becomes
                    // '0x00000020'.
                    sRegisterValue = Regex.Replace(sRegisterValue, "[^0-9a-zA-Z]+", "");

                    sRegisterValue = sRegisterValue.Trim();

                    // Takes the character at index 8, which is '2' for '0x00000020' and gives
                    // Consumer. A value shorter than nine characters, including the empty string
                    // left when no line matched, throws and lands in the catch.
                    switch (sRegisterValue.Substring(8, 1))
                    {
                        case "2":
                            sType = sConsumer;
                            ExitCode = iConsumer;
                            break;
                        case "3":
                            sType = sCorporate;
                            ExitCode = iCorporate;
                            break;
                        default:
                            sType = sUnknown;
                            ExitCode = iUnknown;
                            break;
                    }
                    MainLabel = gLabelMain + sType;


                }
                catch (Exception e)
                {
                    new LogWriter(e.Message);
                    MainLabel = gLabelMain + sError;
                    ExitCode = iError;
                }

            }
            else
            {
                MainLabel = gLabelMain + sError;
            }
        }

        /// <summary>
        /// Reads standard output to the end before WaitForExit, so the child cannot stall on a full
        /// pipe. The constructor ignores the returned code and uses only sSilentMessage.
        /// </summary>
        private int ExecuteExeSimple(string sName, string sParams)
        {
            int iReturn;
            Process process = new Process();
            ProcessStartInfo processInfo = new ProcessStartInfo
            {
                FileName = sName,
                Arguments = sParams,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = Directory.GetCurrentDirectory() + "\\",
                RedirectStandardOutput = true,
            };
            process.EnableRaisingEvents = true;
            process.StartInfo = processInfo;
            try
            {
                process.Start();
                while (!process.StandardOutput.EndOfStream)
                {
                    string line = process.StandardOutput.ReadLine();
                    sSilentMessage = sSilentMessage + Environment.NewLine + line;
                }
            }
            catch (Exception e)
            {
                new LogWriter(e.Message);
                MainLabel = gLabelMain + sError;
                return iError;
            }
            process.WaitForExit();
            iReturn = process.ExitCode;
            process.Close();

            return iReturn;
        }

        public bool checkRequiredFiles()
        {
            bool bReturn = false;

            ConfigFile config = new ConfigFile(Application.StartupPath + "\\" + "Config.ini");

            // The tool is looked up in the current directory, while Config.ini is read from the
            // startup folder.
            if (File.Exists(Directory.GetCurrentDirectory() + "\\" + config.MEInfo))
            {
                bReturn = true;
            }
            else
            {
                bReturn = false;
            }

            if (!bReturn)
            {
                ExitCode = iError;

                new LogWriter("The system cannot find the MEFWInfo64.exe/MEFWInfo64.exe executable file.");
            }

            return bReturn;
        }

        public string MainLabel { get; set; }

        public int ExitCode { get; set; }
    }
}
