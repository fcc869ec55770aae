/*
 * xUnit tests that drive the browser form and its tabs through their public members. They cover
 * startup through Program.Main, the two tab renderers, where the web view sits, and the loading
 * spinner against a local TCP server. They also cover closing tabs by clicking their close
 * buttons, and the error log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EasyTabs;
using Xunit;
using ZALDAVEL;

public class BrowserTests
{
    [Fact]
    public void MainOpensATabPerUrlAndShowsTheSelectedOne()
    {
        string seen = "";
        EventHandler idle = null;
        // The handler removes itself first, so it runs only once, on the first idle after Main has
        // built the form and entered Application.Run. Closing the form ends Run, so Main returns
        // and the assertion is reached.
        idle = (s, e) =>
        {
            Application.Idle -= idle;
            BrowserForm form = Application.OpenForms.OfType<BrowserForm>().Single();
            seen = string.Join(",", form.Tabs.Select(t => t.Content.Visible));
            form.SelectedTabIndex = 1;
            seen += " " + string.Join(",", form.Tabs.Select(t => t.Content.Visible));
            form.Close();
        };
        Application.Idle += idle;
        Program.Main(new[] { "http://127.0.0.1:1/a", "http://127.0.0.1:1/b" });
        // Only the first tab's content is visible at start; after selecting index 1, only the
        // second one is.
        Assert.Equal("True,False False,True", seen);
    }

    [Fact]
    public void CleanRendererHidesTheAddButtonAndTheHover()
    {
        using (BrowserForm form = new BrowserForm())
        {
            form.Tabs.Add(new BrowserTab(form));
            // Renders the strip into a 300×30 bitmap with the cursor at (x, 10) and returns it as
            // PNG bytes, so two renders compare equal only when their images match.
            Func<ChromeTabRenderer, int, byte[]> draw = (renderer, x) =>
            {
                using (Bitmap bitmap = new Bitmap(300, 30))
                using (MemoryStream png = new MemoryStream())
                {
                    renderer.Render(form.Tabs, Graphics.FromImage(bitmap), Point.Empty, new Point(x, 10));
                    bitmap.Save(png, ImageFormat.Png);
                    return png.ToArray();
                }
            };
            ChromeTabRenderer clean = new CleanChromeTabRenderer(form), plain = new ChromeTabRenderer(form);
            // x = -500 lies outside everything, x = 50 is inside the first tab (0 to 198), and x =
            // 210 is inside the add-button area that follows a single tab (200 to 230). The clean
            // renderer must draw the same in all three cases; the plain one must change under
            // hover.
            Assert.Equal(draw(clean, -500), draw(clean, 50));
            Assert.Equal(draw(clean, -500), draw(clean, 210));
            Assert.NotEqual(draw(plain, -500), draw(plain, 50));
            Assert.NotEqual(draw(plain, -500), draw(plain, 210));
            // Even with no hover, the clean renderer's output must differ from the plain one's.
            Assert.NotEqual(draw(plain, -500), draw(clean, -500));
        }
    }

    [Fact]
    public void WebViewFillsTheTabUnderItsBars()
    {
        using (BrowserForm form = new BrowserForm())
        {
            BrowserTab tab = new BrowserTab(form);
            form.Tabs.Add(tab);
            form.SelectedTabIndex = 0;
            // With bars of 24 and 30 pixels in a client area 400 high, the web view must sit at y
            // = 54 and be 346 high, at full width.
            int barsHeight = tab.BrowserMenu.Height + tab.NavigationBar.Height;
            Size size = tab.Content.ClientSize;
            Assert.Equal(new Rectangle(0, barsHeight, size.Width, size.Height - barsHeight), tab.WebView.Bounds);
            Assert.Equal("New Tab", tab.Caption);
        }
    }

    [Fact]
    public void SpinnerTurnsWhileAPageLoads()
    {
        // Port 0 lets the system choose a free port. The server reads one request and waits a
        // second before answering, so the page stays loading long enough for many spinner frames.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        server.AcceptSocketAsync().ContinueWith(accepted =>
        {
            accepted.Result.Receive(new byte[4096]);
            Thread.Sleep(1000);
            accepted.Result.Send(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nok"));
            accepted.Result.Close();
        });
        using (BrowserForm form = new BrowserForm())
        {
            BrowserTab tab = new BrowserTab(form);
            tab.WebView.Source = new Uri("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/");
            List<Icon> icons = new List<Icon>();
            DateTime end = DateTime.Now.AddSeconds(10);
            // Pumps messages until the loading timer stops or ten seconds pass, recording each
            // distinct icon the tab shows along the way.
            while (tab.LoadingTimer.Enabled && DateTime.Now < end)
            {
                if (!icons.Contains(tab.Icon))
                {
                    icons.Add(tab.Icon);
                }
                Application.DoEvents();
            }
            // The tab must end on its default icon after more than five distinct icons. Each frame
            // after the first must be disposed, which ToBitmap reports with
            // ObjectDisposedException.
            Assert.Same(tab.DefaultSiteIcon, tab.Icon);
            Assert.True(icons.Count > 5);
            foreach (Icon frame in icons.Skip(1))
            {
                Assert.Throws<ObjectDisposedException>(() => frame.ToBitmap());
            }
            // The tick's guard: once the window is gone a tick draws nothing.
            form.Dispose();
            tab.LoadingTimer.Start();
            // The sleep and DoEvents let a pending tick run before the icon is checked again.
            Thread.Sleep(200);
            Application.DoEvents();
            Assert.Same(tab.DefaultSiteIcon, tab.Icon);
        }
    }

    private class ClickableForm : BrowserForm
    {
        /// <summary>
        /// Exposes the protected click handler, clicking at x with y = 10, inside the 30-pixel
        /// strip.
        /// </summary>
        public void ClickAt(int x) { OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0)); }
    }

    [Fact]
    public void ClosingTabsCleansThemUpAndTheLastClosesTheWindow()
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Browser.log");
        File.Delete(log);
        using (ClickableForm form = new ClickableForm())
        {
            BrowserTab first = new BrowserTab(form), second = new BrowserTab(form);
            form.Tabs.AddRange(new[] { first, second });
            form.Show();
            form.SelectedTabIndex = 0;
            first.LoadingTimer.Start();
            // With tabs 200 wide and a close area 24 wide, x = 190 gives index 0, and 190 % 200 =
            // 190 is not below 176, so this hits the first tab's close button.
            form.ClickAt(190);
            Assert.Equal(new[] { second }, form.Tabs);
            Assert.True(second.Content.Visible);
            // Closing a tab must dispose its web view and content and stop its loading timer.
            Assert.True(first.WebView.IsDisposed && first.Content.IsDisposed && !first.LoadingTimer.Enabled);
            first.CleanUpAndDispose();
            // Cleaning up an already closed tab again must not write an error to the log.
            Assert.False(File.Exists(log));
            form.ClickAt(190);
            // Closing the only remaining tab closes the shown form, which disposes it.
            Assert.True(form.IsDisposed);
        }
        Program.LogError("first", new Exception("one"));
        Program.LogError("second", new Exception("two"));
        // Both calls must append, in call order; (.|\n)* lets the pattern span the line break
        // between entries.
        Assert.Matches("first.*Exception: one(.|\\n)*second.*Exception: two", File.ReadAllText(log));
    }
}
