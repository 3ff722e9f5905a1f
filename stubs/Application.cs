// Stand-in for the way Windows ends a Windows Forms program (not part of the product). On Windows,
// Application.Exit ends every message loop, so Main returns the code that Program.ExitApplication stored.
// Under Mono it ends only the innermost loop: the wizard's pages, each opened with ShowDialog from the page
// before it, would then wait for ever in the loops of their disposed forms. When the build is not on
// Windows this class takes the place of System.Windows.Forms.Application for the code in namespace
// FWUpdate: it hands each call on, and an Exit inside Run ends the process with that stored code.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace FWUpdate
{
    public static class Application
    {
        private static bool bMessageLoop = false;

        public static string StartupPath
        {
            get { return System.Windows.Forms.Application.StartupPath; }
        }

        public static void EnableVisualStyles()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        public static void SetCompatibleTextRenderingDefault(bool bDefault)
        {
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(bDefault);
        }

        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }

        public static void Run(Form mainForm)
        {
            bMessageLoop = true;
            System.Windows.Forms.Application.Run(mainForm);
            bMessageLoop = false;
        }

        public static void Exit()
        {
            System.Windows.Forms.Application.Exit();
            if (bMessageLoop)
                Environment.Exit((int)typeof(Program).GetField("iReturnCode", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }
    }
}
