using System;
using System.Windows.Forms;

namespace SolriLia.PocketPicture
{
    static class Program
    {
        public static PocketPictureForm MainForm;
        public static Exception UnhandledException;

        /// <summary>
        /// Shows the recovery window. Any exception from it is swallowed so that a second failure
        /// cannot end the process noisily.
        /// </summary>
        private static void RecoveryProc()
        {
            RecoveryForm recoveryForm = new RecoveryForm();
            try
            {
                Application.Run(recoveryForm);
            }
            catch
            {
            }
        }

        [MTAThread]
        static void Main()
        {
            PocketPicture.Program.MainForm = new PocketPictureForm();
            try
            {
                Application.Run(PocketPicture.Program.MainForm);
            }
            catch (Exception exc)
            {
                PocketPicture.Program.UnhandledException = exc;
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(Program.RecoveryProc));
                thread.Start();
                thread.Join();
            }
        }
    }
}
