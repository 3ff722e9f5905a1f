using System;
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

            // "update": the final page's Update button, with the result's message box closed for the user
            string sStatus = "";
            Environment.SetEnvironmentVariable("FWUPDATE_FWSTS3", args[1]);
            frmFinalConfirmation page = new frmFinalConfirmation();
            TextBox txtStatus = (TextBox)Field(page, "txtStatus");
            page.FormClosing += (sender, e) => sStatus = txtStatus.Text;
            page.Show();

            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                    if (form != page)
                        form.Close();
            };
            timer.Start();
            ((Button)Field(page, "btnUpdate")).PerformClick();

            Console.WriteLine("txtStatus:" + Environment.NewLine + sStatus);
            Console.WriteLine("ExitApplication: " + typeof(frmMain).Assembly.GetType("FWUpdate.Program").GetField("iReturnCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            return 0;
        }

        internal static object Field(object target, string sName)
        {
            return target.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }
    }
}
