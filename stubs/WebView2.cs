// Plain stand-in for the WebView2 control, whose Edge runtime only Windows has: it renders nothing,
// but loads its Source over HTTP and raises the navigation events as the control does.
using System;
using System.Net;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private WebClient client;
        private Uri source;

        public event EventHandler NavigationStarting;
        public event EventHandler NavigationCompleted;

        public Uri Source
        {
            get { return source; }
            set
            {
                Stop();
                source = value;
                NavigationStarting?.Invoke(this, EventArgs.Empty);
                client = new WebClient();
                // WebClient raises this on the thread that started the load, the UI thread.
                client.DownloadStringCompleted += (s, e) =>
                {
                    if (!IsDisposed)
                    {
                        NavigationCompleted?.Invoke(this, EventArgs.Empty);
                    }
                };
                client.DownloadStringAsync(value);
            }
        }

        public void Stop()
        {
            client?.CancelAsync();
        }
    }
}
