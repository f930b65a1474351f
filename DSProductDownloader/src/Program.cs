/*
 * Shows a modal downloader dialog built from three command-line arguments (executable path, title,
 * download URL), first applying an optional fourth argument as the thread culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using DSUtilities.Downloader;

namespace DSProductDownloader
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // At least three arguments are required; fewer throw IndexOutOfRangeException.
            string executablePath = args[0];
            string title = args[1];
            string downloadUrl = args[2];

            // The culture is set before the form is constructed, so the constructor runs under it.
            if (args.IsCultureNameProvided())
            {
                SetThreadCulture(args);
            }

            var downloaderForm = new DownloaderForm(executablePath, title, downloadUrl);

            downloaderForm.ShowDialog();
        }

        private static void SetThreadCulture(IList<string> args)
        {
            // An unrecognised culture name throws CultureNotFoundException.
            var culture = new CultureInfo(args[3]);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        private static bool IsCultureNameProvided(this IEnumerable<string> args)
        {
            // Only exactly four arguments count; with five or more, no culture is set.
            return args.Count() == 4;
        }
    }
}
