/*
 * Starts the Windows Forms app on a single-threaded apartment thread and runs Form1. Failures go
 * to ShowError, which shows the exception message in an error box captioned with the product name.
 * Exceptions raised on other threads reach CurrentDomain_UnhandledException, which ends the
 * process with exit code 1.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using System.Windows;

namespace TempMatchApp
{
    static class Program
    {
        public static string Title = Application.ProductName;
        /// <summary>
        /// Gives "Debug" or "Release" from IsDebug, which starts false, so it reads "Release" until
        /// IsDebug is set.
        /// </summary>
        public static string Compile => IsDebug ? "Debug" : "Release";
        public static bool IsDebug = false;
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                // ThrowException keeps Windows Forms from catching UI-thread exceptions itself, so
                // they propagate out of Application.Run to the catch below.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.Run(new Form1());
            }
            catch (Exception ex)
            {
                ShowError(null, ex);
            }
        }
        /// <summary>
        /// 全体の例外ハンドル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                ShowError(null, e.ExceptionObject as Exception);
                // The finally block runs Environment.Exit before the rethrown exception can leave
                // the handler, so the process ends with exit code 1.
                throw e.ExceptionObject as Exception;
            }
            finally
            {
                Environment.Exit(1);
            }
        }
        /// <summary>
        /// スレッド例外処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                ShowError(null, e.Exception);
            }
            finally
            {
                // Application.Exit stops the message loop once the error box is dismissed, so the
                // app does not carry on after the error.
                Application.Exit();
            }
        }

        static void ShowError(Form form, Exception ex)
        {
            // A null form shows the box without an owner window.
            MessageBox.Show(form, ex.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

}
