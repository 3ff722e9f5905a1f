/*
 * First wizard page, showing the edition label that MEFWSKUCheckTool provides. Next hides the page
 * and opens frmPowerWarn modally, then closes this page once that one returns. Cancel only closes
 * the page.
 */
using System;
using System.Windows.Forms;

namespace FWUpdate
{
    /// <summary>
    /// First page of the wizard. It says what the utility does and shows the firmware edition that
    /// MEFWSKUCheckTool reads. Next opens the driver and power checks, Cancel closes the page.
    /// </summary>
    public class frmMain : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblLine;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblSKU;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;

        public frmMain()
        {
            this.InitializeComponent();
            // A new tool instance is made every time this page is constructed, including when Back
            // on a later page builds a fresh frmMain.
            this.lblSKU.Text = new MEFWSKUCheckTool().MainLabel;
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Same as frmPowerWarn: this page stays hidden while the next one is open.
            this.Hide();
            var frmpower = new frmPowerWarn();
            frmpower.ShowDialog();
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.lblSKU = new System.Windows.Forms.Label();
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
            this.label1.Size = new System.Drawing.Size(625, 200);
            this.label1.TabIndex = 8;
            this.label1.Text = "This utility updates the Management Engine firmware of this system." + Environment.NewLine + Environment.NewLine + "It checks that the Management Engine Interface driver is installed and that the system runs on AC power with a charged battery, reads the firmware edition, and then installs the firmware image for that edition." + Environment.NewLine + Environment.NewLine + "Close all other programs and click Next to continue.";
            this.lblSKU.Location = new System.Drawing.Point(11, 230);
            this.lblSKU.Name = "lblSKU";
            this.lblSKU.Size = new System.Drawing.Size(625, 30);
            this.lblSKU.TabIndex = 10;
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(449, 316);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 30);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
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
            this.ClientSize = new System.Drawing.Size(647, 356);
            this.Controls.Add(this.lblLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblSKU);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "frmMain";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Intel Management Engine FW Update Utility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
