/*
 * Writes error messages to FWUpdate_errorlog.txt in the folder of the running assembly.
 * Constructing a LogWriter writes at once, and each write replaces the file, so it keeps only the
 * latest timestamped message.
 */
using System;
using System.IO;
using System.Reflection;

namespace FWUpdate
{
    public class LogWriter
    {
        private string m_exePath = string.Empty;
        public LogWriter(string logMessage)
        {
            LogWrite(logMessage);
        }
        public void LogWrite(string logMessage)
        {
            string format = "yyyy/MM/dd HH:mm:ss:FFF";
            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string sTimestamp = "[ " + DateTime.Now.ToString(format) + " ]";
            File.WriteAllText(m_exePath + "\\FWUpdate_errorlog.txt", sTimestamp + Environment.NewLine + logMessage);
        }
    }
}
