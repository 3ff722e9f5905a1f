using System;
using System.IO;
using System.Windows.Forms;

namespace FWUpdate
{
    /// <summary>
    /// Checks before the silent update that Config.ini is beside the exe and that the files the
    /// update runs or reads are in the current directory: FwDetect.exe, the info tool, SusBde.bat and
    /// each edition's flasher and image. The first missing file is written to the log.
    /// </summary>
    public class CommonFunc
    {
        public bool checkRequiredFiles()
        {
            string sConfigPath = Application.StartupPath + "\\" + "Config.ini";

            if (!File.Exists(sConfigPath))
            {
                new LogWriter("The system cannot find the file " + sConfigPath + ".");
                return false;
            }

            ConfigFile consumer = new ConfigFile(sConfigPath, 2);
            ConfigFile corporate = new ConfigFile(sConfigPath, 3);
            string[] sFiles = { "FwDetect.exe", consumer.MEInfo, "SusBde.bat", consumer.FWUpdateExe, consumer.Bin, corporate.FWUpdateExe, corporate.Bin };

            foreach (string sFile in sFiles)
            {
                if (!File.Exists(Directory.GetCurrentDirectory() + "\\" + sFile))
                {
                    new LogWriter("The system cannot find the file " + sFile + ".");
                    return false;
                }
            }

            return true;
        }
    }
}
