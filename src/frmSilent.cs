/*
 * Performs the unattended firmware update behind a hidden window and turns its outcome into the
 * process exit code. When the form is shown, it checks the Management Engine interface with
 * FwDetect.exe, checks AC power and battery charge, and reads the SKU through MEFWSKUCheckTool.
 * For a recognised SKU it runs SusBde.bat, launches the update tool chosen through ConfigFile, and
 * scans the captured output for success or failure text. ExecuteExe appends each child's output to
 * sSilentMessage, which GetReturnCode parses, and frmSilent_Shown ends by handing a code to
 * Program.ExitApplication.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FWUpdate
{
    public class frmSilent : Form
    {
        private string sSilentMessage;
        private int iErrorCount;
        private const int BATTERY_ALLOWED_PERCENTAGE = 25;
        static bool systemShutdown = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtStatus;

        public frmSilent()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// When systemShutdown is set, one close is cancelled and the flag is cleared, so the next
        /// close goes through.
        /// </summary>
        private void frmSilent_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (systemShutdown)
            {
                systemShutdown = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs the whole update on the UI thread inside Shown; Application.Exit then ends the
        /// message loop, so Main returns the stored code.
        /// </summary>
        private void frmSilent_Shown(object sender, EventArgs e)
        {
            this.Opacity = 100;
            int iReturnCode = 0;
            // When FwDetect reports 8193, no further step runs and the code stays 0.
            if (IsMEInterfaceInstalled())
            {
                if (!GetPowerStatus())
                {
                    iReturnCode = 20;
                }
                else
                {

                    int iMEInfoWinExitCode = 0;
                    MEFWSKUCheckTool mefw = new MEFWSKUCheckTool();
                    iMEInfoWinExitCode = mefw.ExitCode;
                    // ExitCode 0 is the SKU tool's error result and 1 its unknown result. Both
                    // give 5, so only SKU codes 2 and 3 reach the update.
                    if ((iMEInfoWinExitCode == 0) || (iMEInfoWinExitCode == 1))
                    {
                        iReturnCode = 5;
                    }
                    else
                    {
                        //resets the AIS register
                        string sPath = System.IO.Directory.GetCurrentDirectory() + "\\" + "SusBde.bat";
                        string sExeCommand = "/C \"" + sPath + "\"";
                        ExecuteExe("cmd.exe", sExeCommand, ProcessWindowStyle.Hidden);

                        // Clears the FwDetect and batch output, so GetReturnCode sees only the
                        // update tool's lines.
                        sSilentMessage = "";
                        selectMEVersion(iMEInfoWinExitCode);
                        // The exit code returned by selectMEVersion is not used here; the result
                        // comes from the output text.
                        iReturnCode = GetReturnCode(sSilentMessage);
                    }
                }
            }
            Program.ExitApplication(iReturnCode);
        }
        /// <summary>
        /// Returns true if Power and BatteryChargeStatus and BatteryRemaining are OK for proceeding
        /// </summary>
        /// <returns></returns>
        private bool GetPowerStatus()
        {
            bool bPowerState = true;
            PowerStatus powerStatus = SystemInformation.PowerStatus;
            // Same rule as the interactive power page: AC power, a known battery state and at
            // least 25 percent. For example, 0.30 becomes 30 and passes.
            float fBatteryLife = powerStatus.BatteryLifePercent*100;

            if(powerStatus.PowerLineStatus == PowerLineStatus.Online)
            {
                switch (powerStatus.BatteryChargeStatus)
                {
                    case System.Windows.Forms.BatteryChargeStatus.NoSystemBattery:
                        bPowerState = false;                                             
                        break;
                    case System.Windows.Forms.BatteryChargeStatus.Unknown:
                        bPowerState = false;
                        break;
                    default:
                        if (fBatteryLife < BATTERY_ALLOWED_PERCENTAGE)                        
                            bPowerState = false;                        
                        else if (fBatteryLife >= BATTERY_ALLOWED_PERCENTAGE)
                            bPowerState = true;                       
                        break;
                }
            }
            else            
                bPowerState = false;            

            return bPowerState;
        }

        /// <summary>
        /// Detects whether the ME Interface driver is installed in the system
        /// </summary>
        /// <returns></returns>
        private bool IsMEInterfaceInstalled()
        {
            bool bReturn = false;

            // ExecuteExe returns 0 when FwDetect cannot start, which counts as installed here.
            if (ExecuteExe("FwDetect.exe", "/fw 1.1.1.1 /fwcode ME", ProcessWindowStyle.Hidden) == 8193)
            {
                bReturn = false;
                //message interface not installed 
            }
            else
                bReturn = true;

           return bReturn;
        }

        /// <summary>
        /// The last matching line decides. Success text (case-sensitive) gives 0, a line containing
        /// 'failed' in any case gives 1, and other lines leave the code alone, so the start-failure
        /// line ExecuteExe adds gives 1. 'failed step' followed by 'Successfully installed the
        /// driver' gives 0, the reverse order gives 1, and empty output gives 0.
        /// </summary>
        internal static int GetReturnCode(string sMessage)
        {
            // Splitting on both characters with RemoveEmptyEntries drops the blank entries left by
            // the newline ExecuteExe puts before each line.
            string[] lines = sMessage.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

            string code = "0";
            foreach (string lin in lines)
            {
                if (lin.Contains("Successfully installed the driver"))
                {
                     code = "0"; //Success
                }
                else  if (lin.ToLower().Contains("failed"))
                {
                    code="1"; 
                }
            }

            return int.Parse(code);
        }

        /// <summary>
        /// Reads standard output to the end before WaitForExit, so the child cannot block on a full
        /// pipe. sSilentMessage starts as null, which string concatenation treats as empty.
        /// </summary>
        private int ExecuteExe(string sName, string sParams, ProcessWindowStyle sWindowStyle, bool bDisplayMessage = false)
        {
            int iReturn = 0;
            Process process = new Process();
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = sName;
            processInfo.Arguments = sParams;
            processInfo.WindowStyle = sWindowStyle;
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            processInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory() + "\\";
            processInfo.RedirectStandardOutput = true;
            processInfo.Verb = "runas";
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
                // The result is read from the output, so a tool that could not start is told there.
                sSilentMessage = sSilentMessage + Environment.NewLine + sName + " failed to start: " + e.Message;
                return iReturn;
            }
            process.WaitForExit();
            iReturn = process.ExitCode;
            process.Close();
            return iReturn;
        }

        /// <summary>
        /// Same capture as ExecuteExe, but without the runas verb and without reporting a start
        /// failure in the output; the failure is only logged.
        /// </summary>
        private int ExecuteExeSimple(string sName, string sParams, ProcessWindowStyle sWindowStyle)
        {
            int iReturn = 0;
            Process process = new Process();
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = sName;
            processInfo.Arguments = sParams;
            processInfo.WindowStyle = sWindowStyle;
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            processInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory() + "\\";
            processInfo.RedirectStandardOutput = true;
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
            }
            process.WaitForExit();
            iReturn = process.ExitCode;
            process.Close();
            return iReturn;
        }

        /// <summary>
        /// Builds '-F "&lt;current directory&gt;\&lt;Bin&gt;" -OEMID &lt;OEMID&gt;
        /// &lt;AdditionalParams&gt;' from the ConfigFile created with the SKU code, then runs the
        /// FWUpdateExe it names.
        /// </summary>
        private int selectMEVersion(int iMEInfoWinReturn)
        {
            string sParams;
            int iExitCode = 0;

            ConfigFile editionConfig = new ConfigFile(Application.StartupPath + "\\" + "Config.ini", iMEInfoWinReturn);

            sParams = "-F \"" + System.IO.Directory.GetCurrentDirectory() + "\\" + editionConfig.Bin + "\"" + " " + "-OEMID " + editionConfig.OEMID + " " + editionConfig.AdditionalParams;

            iExitCode = ExecuteExe(editionConfig.FWUpdateExe, sParams, ProcessWindowStyle.Hidden, true);

            return iExitCode;
        }

        private void frmSilent_Load(object sender, EventArgs e)
        {
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: the form starts minimized, transparent and off the taskbar, and its
        /// Load, Shown and FormClosing events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.txtStatus.Location = new System.Drawing.Point(12, 58);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.Size = new System.Drawing.Size(428, 144);
            this.txtStatus.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 214);
            this.Controls.Add(this.txtStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "frmSilent";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Intel ME Firmware update is ongoing";
            this.Opacity = 0;
            this.WindowState = FormWindowState.Minimized;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSilent_FormClosing);
            this.Load += new System.EventHandler(this.frmSilent_Load);
            this.Shown += new EventHandler(this.frmSilent_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
