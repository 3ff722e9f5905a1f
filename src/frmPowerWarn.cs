/*
 * Wizard page that checks the Management Engine interface and the power supply before moving on to
 * the final confirmation page. Next runs FwDetect.exe and treats exit code 8193 as a missing
 * interface. GetPowerStatus then requires AC power plus a battery charged to at least 25 percent.
 * Any failure shows a message and replaces this page with a fresh main form through
 * returnToMainForm, and closing the window by the user or Task Manager ends the application with
 * code 20.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FWUpdate
{
    public class frmPowerWarn : Form
    {
        /// <summary>
        /// Minimum charge in percent, compared against BatteryLifePercent scaled by 100.
        /// </summary>
        private const int BATTERY_ALLOWED_PERCENTAGE = 25;

        private int gExitValue = 20;
        private static string sSilentMessage;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblLine;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;

        public frmPowerWarn()
        {
            this.InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            string sErrorMessage = "";

            if (ExecuteExe("FwDetect.exe", "/fw 1.1.1.1 /fwcode ME", ProcessWindowStyle.Hidden) == 8193)
            {
                //message interface not installed
                if (MessageBox.Show("Intel(R) Management Engine Interface is not installed in the system.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                    returnToMainForm();
            }
            else if (!this.Visible)
            {
                // FwDetect.exe could not be started: ExecuteExe has told the user and returned to the
                // main form, so the checks end here.
            }
            else if (GetPowerStatus(out sErrorMessage))
            {
                this.Hide();
                // ShowDialog blocks until the confirmation page closes; only then is this hidden
                // page closed.
                var frmconfirm = new frmFinalConfirmation();
                frmconfirm.ShowDialog();
                this.Close();
            }
            else
            {
                if (MessageBox.Show(sErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                    returnToMainForm();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            returnToMainForm();
        }
        /// <summary>
        /// Builds sErrorMessage on every call, but callers show it only when the result is false.
        /// When AC power is not reported online, both message parts are replaced by the adapter
        /// request.
        /// </summary>
        private bool GetPowerStatus(out string sErrorMessage)
        {
            bool bPowerState = true;
            PowerStatus powerStatus = SystemInformation.PowerStatus;
            // BatteryLifePercent is a fraction from 0 to 1, so 0.24 becomes 24 and fails the 25
            // percent limit, while 0.25 passes.
            float fBatteryLife = powerStatus.BatteryLifePercent * 100;
            string sErrorFirstPart = "";
            String sErrorSecondPart = "In order to proceed to firmware update, make sure that a working system battery with at least" + Environment.NewLine  + BATTERY_ALLOWED_PERCENTAGE.ToString() + "% battery charge is installed in the system."; 

            if (powerStatus.PowerLineStatus == PowerLineStatus.Online)
            {
                // On AC power, a missing battery or an unknown charge state fails regardless of
                // the percentage.
                switch(powerStatus.BatteryChargeStatus)
                {
                    case System.Windows.Forms.BatteryChargeStatus.NoSystemBattery:
                        sErrorFirstPart = "System battery is not installed in the system.";
                        bPowerState = false;
                        break;
                    case System.Windows.Forms.BatteryChargeStatus.Unknown:
                        sErrorFirstPart = "System battery status is unknown.";
                        bPowerState = false;
                        break;
                    default:
                        if (fBatteryLife < BATTERY_ALLOWED_PERCENTAGE)
                        {
                            sErrorFirstPart = "System battery power is less than " + BATTERY_ALLOWED_PERCENTAGE.ToString() + "% (Charge Percentage = " + fBatteryLife.ToString() + "%).";
                            bPowerState = false;
                        }
                        else if (fBatteryLife >= BATTERY_ALLOWED_PERCENTAGE)
                            bPowerState = true;
                        break;
                }
            }
            else
            {
                sErrorFirstPart = "This process requires power to avoid an accidental power-off during an update.";
                sErrorSecondPart = "Connect the AC adapter to the system.";
                bPowerState = false;
            }
            sErrorMessage = sErrorFirstPart + Environment.NewLine + sErrorSecondPart;

            return bPowerState;
        }

        /// <summary>
        /// Captures standard output into the static sSilentMessage, reading to the end before
        /// WaitForExit. On a start failure it logs, tells the user, runs returnToMainForm and
        /// returns 0. Since 0 is not 8193, btnNext_Click moves on to its visibility check.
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
                MessageBox.Show("An error occured. Please check the log files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                returnToMainForm();
                return iReturn;
            }
            process.WaitForExit();
            iReturn = process.ExitCode;
            process.Close();

            
            return iReturn;
        }

        /// <summary>
        /// ShowDialog blocks until the new main form closes, so this page stays hidden but open
        /// meanwhile and is closed only afterwards.
        /// </summary>
        private void returnToMainForm()
        {
            this.Hide();
            frmMain frmmain = new frmMain();
            frmmain.ShowDialog();
            this.Close();
        }

        private void frmPower_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Other close reasons, such as an Application.Exit call, pass without setting a code,
            // so an exit code set elsewhere survives.
            if (CloseReason.UserClosing == e.CloseReason || CloseReason.TaskManagerClosing == e.CloseReason)
            {
                Program.ExitApplication(gExitValue);
                gExitValue = 20;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: Next is the accept button, Back is the cancel button, and FormClosing
        /// is wired to frmPower_FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPowerWarn));
            this.lblLine = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.SuspendLayout();
            lblLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLine.Location = new System.Drawing.Point(11, 304);
            this.lblLine.Name = "lblLine";
            this.lblLine.Size = new System.Drawing.Size(625, 1);
            this.lblLine.TabIndex = 9;
            this.label1.Location = new System.Drawing.Point(11, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(625, 266);
            this.label1.TabIndex = 8;
            this.label1.Text = resources.GetString("label1.Text");
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(449, 316);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 30);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "< Back";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(545, 316);
            this.btnNext.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(90, 30);
            this.btnNext.TabIndex = 6;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            // Back closes the page itself. A DialogResult on it (CancelButton sets Cancel) makes Mono raise
            // FormClosing as UserClosing before the click is handled, which ends the wizard with 20.
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
            this.ClientSize = new System.Drawing.Size(647, 356);
            this.Controls.Add(this.lblLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "frmPowerWarn";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPower_FormClosing);
            this.Text = "Intel Management Engine FW Update Utility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
