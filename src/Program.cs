/*
 * Starts the browser with one tab per command-line URL, or one blank tab when none is given,
 * selects the first tab and runs the message loop; LogError appends error lines to a log file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZALDAVEL
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            BrowserForm form = new BrowserForm();
            foreach (string url in args)
            {
                BrowserTab tab = new BrowserTab(form) { TargetUrl = url };
                tab.WebView.Source = new Uri(url);
                form.Tabs.Add(tab);
            }
            if (args.Length == 0)
            {
                form.Tabs.Add(new BrowserTab(form));
            }
            form.SelectedTabIndex = 0;
            Application.Run(form);
        }

        public static void LogError(string message, Exception ex)
        {
            // Each call appends one line to Browser.log in the application's base directory: the
            // local time, the message, then the exception's full text.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Browser.log"),
                DateTime.Now + " " + message + ": " + ex + Environment.NewLine);
        }
    }
}
