/*
 * Runs the firmware update from the last wizard page. On Update it reads the edition from
 * MEFWSKUCheckTool's exit code, runs SusBde.bat, runs the edition's flasher with its output
 * streamed into txtStatus, and derives the result from that text with frmSilent.GetReturnCode. It
 * then ends the program with Program.ExitApplication. OutputHandler edits the text box so that
 * repeated progress lines overwrite their earlier line instead of piling up. iRemoveEmptyLines
 * makes the first two output lines join without breaks.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace FWUpdate
{
    /// <summary>
    /// Last page of the wizard, opened by frmPowerWarn once the driver and power checks pass. Update
    /// runs the firmware update as frmSilent does after its power check, with the flasher's output
    /// shown live in txtStatus, tells the user the result and ends the application with its code.
    /// </summary>
    public class frmFinalConfirmation : Form
    {
        /// <summary>
        /// Counts every output line that OutputHandler sees, empty or not. While the count is under
        /// 2, non-empty lines are appended without a newline and empty lines add nothing; after
        /// that, each line starts on a new line.
        /// </summary>
        private int iRemoveEmptyLines = 0;
        static bool systemShutdown = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblLine;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnUpdate;

        public frmFinalConfirmation()
        {
            this.InitializeComponent();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            int iReturnCode = 0;
            // Both buttons stay disabled until the program ends. ExecuteExeNew pumps messages with
            // DoEvents, so without this a click could start a second run or leave the page
            // mid-flash.
            btnUpdate.Enabled = false;
            btnBack.Enabled = false;

            MEFWSKUCheckTool mefw = new MEFWSKUCheckTool();
            int iMEInfoWinExitCode = mefw.ExitCode;
            // As in frmSilent: exit code 0 (the tool's error value) or 1 (unknown edition) means no
            // firmware is flashed.
            if ((iMEInfoWinExitCode == 0) || (iMEInfoWinExitCode == 1))
            {
                iReturnCode = 5;
                MessageBox.Show("The firmware edition of this system could not be determined. No firmware was flashed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                //resets the AIS register
                ExecuteExeNew("cmd.exe", "/C \"" + System.IO.Directory.GetCurrentDirectory() + "\\" + "SusBde.bat\"", ProcessWindowStyle.Hidden);

                // The exit code doubles as the edition number: 2 reads the Consumer section and 3
                // reads the Corporate section.
                ConfigFile editionConfig = new ConfigFile(Application.StartupPath + "\\" + "Config.ini", iMEInfoWinExitCode);
                // With Bin "ME.bin", OEMID "X" and no AdditionalParams, the arguments are -F
                // "<current dir>\ME.bin" -OEMID X followed by a trailing space.
                string sParams = "-F \"" + System.IO.Directory.GetCurrentDirectory() + "\\" + editionConfig.Bin + "\"" + " " + "-OEMID " + editionConfig.OEMID + " " + editionConfig.AdditionalParams;
                ExecuteExeNew(editionConfig.FWUpdateExe, sParams, ProcessWindowStyle.Hidden, true);
                // Output lines posted by OutputHandler are shown before the result is read from them.
                Application.DoEvents();
                // The flasher's exit code is not used; the result comes only from the text now in
                // txtStatus.
                iReturnCode = frmSilent.GetReturnCode(txtStatus.Text);

                if (iReturnCode == 0)
                    MessageBox.Show("The firmware update completed successfully. Restart the system to finish the update.", "Firmware update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show("The firmware update failed. The flasher's messages are shown on this page.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Program.ExitApplication(iReturnCode);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Back to a fresh main page, as frmPowerWarn.returnToMainForm does.
            this.Hide();
            // ShowDialog blocks until the new main page closes, and only then is this page closed.
            frmMain frmmain = new frmMain();
            frmmain.ShowDialog();
            this.Close();
        }

        private int ExecuteExeNew(string sName, string sParams, ProcessWindowStyle sWindowStyle, bool bDisplayMessage = false)
        {
            int iReturn = 0;
            Process process = new Process();
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = sName;
            processInfo.Arguments = sParams;
            processInfo.WindowStyle = sWindowStyle;
            processInfo.CreateNoWindow = true;
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            processInfo.UseShellExecute = false;
            processInfo.WorkingDirectory = System.IO.Directory.GetCurrentDirectory() + "\\";
            processInfo.RedirectStandardOutput = true;
            process.EnableRaisingEvents = true;

            process.StartInfo = processInfo;
            if (bDisplayMessage)
            {
                process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
            }

            try
            {
                process.Start();
                // Reading starts even when no handler is attached, so the output pipe is drained
                // and the child cannot block on it.
                process.BeginOutputReadLine();

                // Pumping the message queue lets the output lines posted with BeginInvoke be
                // painted while the tool runs. The loop spins without sleeping.
                while (!process.HasExited)
                {
                    Application.DoEvents();
                }
                
            }
            catch (Exception e)
            {
                new LogWriter(e.Message);
                // The result is read from txtStatus, so a shown tool that could not start is told there.
                if (bDisplayMessage)
                    txtStatus.AppendText(Environment.NewLine + sName + " failed to start: " + e.Message);
                return iReturn;
            }
            // The parameterless WaitForExit also waits until the redirected output has been read
            // to its end, so the last lines reach OutputHandler before the code is returned.
            process.WaitForExit();
            iReturn = process.ExitCode;
            if (!systemShutdown)
            {
                process.Close();
            }

            System.Console.WriteLine("@@@@@@@@@@@@@" + iReturn.ToString());

            return iReturn;
        }

        private void OutputHandler(Object sender, DataReceivedEventArgs e)
        {
            // Output events arrive on a worker thread. BeginInvoke re-posts the same call to the
            // UI thread without waiting for it.
            if (this.txtStatus.InvokeRequired)
                this.txtStatus.BeginInvoke(new DataReceivedEventHandler(OutputHandler), new object[] { sender, e });
            else
            {
                if (!(string.IsNullOrEmpty(e.Data)))
                {
                    // The first verification progress line is appended. Each later one replaces
                    // every line that has the same prefix, so the box shows a single line updated
                    // in place.
                    if (e.Data.Contains("Sending the update image to FW for verification:"))
                    {
                        if (txtStatus.Text.Contains("Sending the update image to FW for verification:"))
                        {
                            string[] lines = txtStatus.Lines;
                            for (int i = 0; i < lines.Length; i++)
                            {
                                System.Console.WriteLine("#####: " + i.ToString() + lines[i]);
                                if (lines[i].Contains("Sending the update image to FW for verification:"))
                                {
                                    lines[i] = e.Data;
                                    System.Console.WriteLine(Environment.NewLine + i.ToString() + "=====" + e.Data);
                                }
                            }
                            txtStatus.Lines = lines;
                        }
                        else
                            txtStatus.AppendText(Environment.NewLine + e.Data);
                    }
                    else if (e.Data.Contains("FW Update:"))
                    {
                        if (txtStatus.Text.Contains("FW Update:"))
                        {
                            string[] lines = txtStatus.Lines;
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (lines[i].Contains("FW Update:"))
                                    lines[i] = e.Data + " Do not Interrupt";
                            }

                            txtStatus.Lines = lines;
                        }
                        else
                            txtStatus.AppendText(Environment.NewLine + e.Data);
                    }
                    else if (!(e.Data.Contains("Do not Interrupt")))
                    {
                        // Example: output "A", "", "B". "A" is appended with the count at 0, the
                        // empty line only raises the count to 2, and "B" then gets a newline, so
                        // the box reads A and B on separate lines.
                        if (iRemoveEmptyLines >= 2)
                        {
                            txtStatus.AppendText(Environment.NewLine + e.Data);
                            iRemoveEmptyLines++;
                        }
                        else
                        {
                            txtStatus.AppendText(e.Data);
                            iRemoveEmptyLines++;
                        }
                    }
                }
                else
                {
                    if (iRemoveEmptyLines >= 2)
                    {
                        txtStatus.AppendText(Environment.NewLine);
                        iRemoveEmptyLines++;
                    }
                    else
                        iRemoveEmptyLines++;
                }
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

        private void InitializeComponent()
        {
            this.lblLine = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            lblLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLine.Location = new System.Drawing.Point(11, 304);
            this.lblLine.Name = "lblLine";
            this.lblLine.Size = new System.Drawing.Size(625, 1);
            this.lblLine.TabIndex = 9;
            this.label1.Location = new System.Drawing.Point(11, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(625, 70);
            this.label1.TabIndex = 8;
            this.label1.Text = "The system is ready for the firmware update. Click Update to start it." + Environment.NewLine + Environment.NewLine + "Do not interrupt the update: do not turn off the system, disconnect the AC adapter or close this program until it has finished.";
            this.txtStatus.Location = new System.Drawing.Point(11, 90);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(625, 200);
            this.txtStatus.TabIndex = 10;
            this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBack.Location = new System.Drawing.Point(449, 316);
            this.btnBack.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(90, 30);
            this.btnBack.TabIndex = 7;
            this.btnBack.Text = "< Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Location = new System.Drawing.Point(545, 316);
            this.btnUpdate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(90, 30);
            this.btnUpdate.TabIndex = 6;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(647, 356);
            this.Controls.Add(this.lblLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnUpdate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "frmFinalConfirmation";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Intel Management Engine FW Update Utility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
