/*
 * Chooses between the interactive wizard and an unattended silent run from the first command-line
 * argument, and returns the process exit code. With no argument frmMain runs; with /silent two
 * prerequisite checks gate frmSilent, and any other argument exits with 2. Forms report their
 * result through ExitApplication, which stores the code that Main returns once the message loop
 * ends.
 */
using System;
using System.Windows.Forms;

namespace FWUpdate
{
    static class Program
    {
        private static int iReturnCode = 0;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            string[] args = Environment.GetCommandLineArgs();

            // GetCommandLineArgs puts the program path at index 0, so this tests for a user
            // argument. An empty first argument falls through, and Main returns 0.
            if (args.Length > 1)
            {

                if(!String.IsNullOrEmpty(args[1]))
                {
                    if (args[1] == "/silent")
                    {

                        CommonFunc comFunc = new CommonFunc();

                        if (comFunc.checkRequiredFiles())
                        {

                            BIOSECChecker bioseccheck = new BIOSECChecker();

                            if (bioseccheck.checkBIOSECInformation())
                            {
                                Application.EnableVisualStyles();
                                Application.SetCompatibleTextRenderingDefault(false);
                                Application.Run(new frmSilent());
                            }
                            else
                            {
                                iReturnCode = 3;
                                // No message loop is running yet, so Main simply returns the
                                // stored code.
                                ExitApplication(iReturnCode);
                            }
                        }
                        else
                        {
                            iReturnCode = 4;
                            ExitApplication(iReturnCode);

                        }


                    }
                    else
                    {
                        iReturnCode = 2;
                        ExitApplication(iReturnCode);
                    }
                }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmMain());
            }
            return iReturnCode;
        }

        public static void ExitApplication(int iReturnCode)
        {
            Program.iReturnCode = iReturnCode;
            Application.Exit();
        }
    }
}
