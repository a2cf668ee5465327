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

        /// <summary>
        /// A failure in an event handler leaves Application.Run, as on the phone, so that Main shows
        /// the recovery window; it keeps its own stack trace.
        /// </summary>
        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.Exception).Throw();
        }

        [MTAThread]
        static void Main()
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Program.Application_ThreadException);
            PocketPicture.Program.MainForm = new PocketPictureForm();
            try
            {
                Application.Run(PocketPicture.Program.MainForm);
            }
            catch (Exception exc)
            {
                // The main window ends, and with it any hold it has on the stylus; its picture stays
                // for the recovery window.
                PocketPicture.Program.MainForm.Hide();
                PocketPicture.Program.UnhandledException = exc;
                System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(Program.RecoveryProc));
                thread.Start();
                thread.Join();
            }
        }
    }
}
