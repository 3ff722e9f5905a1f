using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FWUpdate.Tests
{
    /// <summary>
    /// Runs the program's classes in a process of its own, started by TestRun.Host in a folder of
    /// stand-ins. The code reads Config.ini from Application.StartupPath, the started program's
    /// folder: in the test process that is the test host's, here it is this exe's, beside which the
    /// build puts Config.ini.
    /// </summary>
    public static class WizardHost
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Each argument after the first is a register value for the stand-in info tool.
            if (args[0] == "edition")
            {
                // What MEFWSKUCheckTool makes of each value
                for (int i = 1; i < args.Length; i++)
                {
                    Environment.SetEnvironmentVariable("FWUPDATE_FWSTS3", args[i]);
                    MEFWSKUCheckTool tool = new MEFWSKUCheckTool();
                    Console.WriteLine(args[i] + " => " + tool.ExitCode + " " + tool.MainLabel);
                }
                return 0;
            }

            // "update": the final page's Update button; "next": the power page's Next button. args[1] is
            // the register value, args[2] a tool to take from the folder. The windows that the click
            // opens are closed for the user.
            string sStatus = "";
            string sClosed = "";
            bool bUpdate = args[0] == "update";
            Environment.SetEnvironmentVariable("FWUPDATE_FWSTS3", args[1]);
            if (args.Length > 2)
                File.Delete(args[2]);
            Form page = bUpdate ? (Form)new frmFinalConfirmation() : new frmPowerWarn();
            if (bUpdate)
                page.FormClosing += (sender, e) => sStatus = ((TextBox)Field(page, "txtStatus")).Text;
            page.Show();

            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                    if (form != page)
                    {
                        sClosed += " " + form.GetType().Name;
                        form.Close();
                    }
            };
            timer.Start();
            ((Button)Field(page, bUpdate ? "btnUpdate" : "btnNext")).PerformClick();

            Console.WriteLine("txtStatus:" + Environment.NewLine + sStatus);
            Console.WriteLine("Closed:" + sClosed);
            Console.WriteLine("ExitApplication: " + typeof(frmMain).Assembly.GetType("FWUpdate.Program").GetField("iReturnCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            return 0;
        }

        internal static object Field(object target, string sName)
        {
            return target.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }
}
