/*
 * Hosts a tabbed browser window on EasyTabs, where each tab owns a borderless child form holding a
 * WebView2 under a navigation toolbar and a menu. The custom renderer hides the add button and
 * passes the base renderer an off-screen cursor, so no tab is drawn as hovered. While a navigation
 * runs, each tab swaps its icon on a timer for a rotating arc. The default icon comes back when
 * the navigation completes. When the tab closes, its timer, web view and child form are torn down;
 * BrowserForm wires the renderer into the main window.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using EasyTabs;
using Microsoft.Web.WebView2.WinForms;
using System.Runtime.InteropServices;

namespace ZALDAVEL
{
    // =========================================================================
    //  MODERN CHROME TAB RENDERER CUSTOMIZE
    // =========================================================================
    public class CleanChromeTabRenderer : ChromeTabRenderer
    {
        public CleanChromeTabRenderer(TitleBarTabs parentWindow) : base(parentWindow)
        {
            this.ShowAddButton = false;
        }

        public override void Render(List<TitleBarTab> tabs, Graphics graphicsContext, Point offset, Point cursorPosition, bool forceRedraw = false)
        {
            // Force mouse cursor position to far outside boundaries to turn off hover items
            Point offScreenCursor = new Point(-1000, -1000);
            // The real cursorPosition argument is discarded, while offset and forceRedraw pass
            // through unchanged.
            base.Render(tabs, graphicsContext, offset, offScreenCursor, forceRedraw);
        }
    }

    // =========================================================================
    //  BROWSER TAB - Stores individual WebView and Navigation controls + Loading State Timer + Active Downloads Count
    // =========================================================================
    public class BrowserTab : TitleBarTab
    {
        /// <summary>
        /// Frees the native icon handle made by Bitmap.GetHicon, which the Icon built from it does
        /// not own.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);

        public WebView2 WebView { get; set; }
        public ToolStrip NavigationBar { get; set; }
        public MenuStrip BrowserMenu { get; set; }
        public StatusStrip BottomStatusStrip { get; set; }
        public ToolStripStatusLabel StatusLabel { get; set; }

        public string TargetUrl { get; set; }
        public string PostData { get; set; }

        public bool IsDownloadInitiated { get; set; } = false;
        public int ActiveDownloadsCount { get; set; } = 0;
        public BrowserTab OpenerTab { get; set; } = null;

        public Timer LoadingTimer { get; set; }
        public int SpinnerAngle { get; set; } = 0;
        public Icon DefaultSiteIcon { get; set; }

        public BrowserTab(TitleBarTabs parent) : base(parent)
        {
            // A non-top-level form can be embedded as the tab's Content instead of opening as its
            // own window.
            Form tabForm = new Form
            {
                TopLevel = false,
                FormBorderStyle = FormBorderStyle.None,
                Dock = DockStyle.Fill,
                Visible = true,
                ShowInTaskbar = false
            };

            Panel panel = new Panel { Dock = DockStyle.Fill };

            this.WebView = new WebView2 { Dock = DockStyle.Fill };
            this.NavigationBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            this.BrowserMenu = new MenuStrip { Dock = DockStyle.Top };

            // WinForms docks the last-added control first, so BrowserMenu takes the top edge,
            // NavigationBar sits below it and WebView fills what remains.
            panel.Controls.Add(this.WebView);
            panel.Controls.Add(this.NavigationBar);
            panel.Controls.Add(this.BrowserMenu);
            tabForm.Controls.Add(panel);

            tabForm.CreateControl();
            panel.CreateControl();

            // Reading Handle forces each native window to be created now, before the tab is first
            // shown.
            _ = tabForm.Handle;
            _ = panel.Handle;
            _ = WebView.Handle;

            this.Content = tabForm;
            this.Caption = "New Tab";
            this.Icon = SystemIcons.Application;

            // This is the same object as the initial Icon, so ReplaceIcon's reference check treats
            // the starting icon as the default and never disposes it.
            this.DefaultSiteIcon = SystemIcons.Application;
            
            // Set spinner speed to ~75ms per frame so one full revolution takes a smooth and readable 0.9 seconds
            this.LoadingTimer = new Timer { Interval = 75 };
            this.LoadingTimer.Tick += (s, e) =>
            {
                // Ticks that arrive after the hosting window is gone do nothing.
                if (this.Parent != null && !this.Parent.IsDisposed)
                {
                    // Increment rotation angle by 30 degrees per frame (12 frames per full circle revolution)
                    this.SpinnerAngle = (this.SpinnerAngle + 30) % 360;
                    // The previous frame is disposed inside ReplaceIcon, so at most one spinner
                    // icon is alive at a time.
                    ReplaceIcon(GenerateSpinnerIcon(this.SpinnerAngle));
                    this.Parent.RedrawTabs();
                }
            };
            this.WebView.NavigationStarting += (s, e) => this.LoadingTimer.Start();
            // Runs whether the navigation succeeded or not, so the spinner never keeps turning
            // after a load ends.
            this.WebView.NavigationCompleted += (s, e) =>
            {
                this.LoadingTimer.Stop();
                ReplaceIcon(this.DefaultSiteIcon);
                this.Parent.RedrawTabs();
            };
            // Disposal is tied to the tab's Closing event rather than done by callers.
            this.Closing += (s, e) => CleanUpAndDispose();
        }

        /// <summary>
        /// Each spinner frame is disposed once replaced; DefaultSiteIcon is kept.
        /// </summary>
        private void ReplaceIcon(Icon icon)
        {
            // Reference comparison: on tick one, the default is kept and frame 30 is set; on tick
            // two, frame 30 is disposed; on completion, the last frame is disposed and the default
            // is restored.
            if (this.Icon != this.DefaultSiteIcon)
            {
                this.Icon.Dispose();
            }
            this.Icon = icon;
        }

        /// <summary>
        /// Dynamically drawn 16x16 rotating incomplete/broken circle (280 degs).
        /// </summary>
        private static Icon GenerateSpinnerIcon(int angle)
        {
            using (Bitmap bmp = new Bitmap(16, 16))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // Translating to the centre (8,8), rotating, then translating back spins the
                    // arc in place instead of around the top-left corner.
                    g.TranslateTransform(8, 8);
                    g.RotateTransform(angle);
                    g.TranslateTransform(-8, -8);
                    
                    // Draw clean white circle arc (280 degrees, leaving a gap)
                    using (Pen pen = new Pen(Color.FromArgb(220, 255, 255, 255), 2.2f))
                    {
                        // The arc sits inside the 2..14 box and sweeps from 0 to 280 degrees, so
                        // the 80-degree gap makes the rotation visible.
                        g.DrawArc(pen, 2, 2, 12, 12, 0, 280);
                    }
                    
                    IntPtr hIcon = bmp.GetHicon();
                    // Clone yields an Icon independent of hIcon, so the handle can be destroyed on
                    // the next line while the result stays usable.
                    Icon resultIcon = (Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
                    DestroyIcon(hIcon);
                    return resultIcon;
                }
            }
        }

        public void CleanUpAndDispose()
        {
            try
            {
                if (LoadingTimer != null)
                {
                    LoadingTimer.Stop();
                    LoadingTimer.Dispose();
                }

                if (WebView != null)
                {
                    // Any exception from Stop is swallowed so the web view is still disposed.
                    try { WebView.Stop(); } catch { }
                    if (!WebView.IsDisposed)
                    {
                        WebView.Dispose();
                    }
                }

                // Hide and detach background child Form completely to clear memory allocations
                Control contentControl = this.Content;
                if (contentControl != null && !contentControl.IsDisposed)
                {
                    contentControl.Visible = false;
                    if (contentControl is Form frm)
                    {
                        frm.ShowInTaskbar = false;
                    }
                    // The form is detached before Close and Dispose so the hosting window no longer
                    // holds references to it; Dispose also disposes the controls it holds.
                    contentControl.Parent = null;
                    if (contentControl is Form formObj)
                    {
                        formObj.Close();
                    }
                    contentControl.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so closing the tab continues even if part of
                // the cleanup failed.
                Program.LogError("CleanUpAndDispose error", ex);
            }
        }
    }

    // =========================================================================
    //  BROWSER FORM - Main window hosting the tab strip
    // =========================================================================
    public class BrowserForm : TitleBarTabs
    {
        public BrowserForm()
        {
            this.Size = new Size(1024, 768);
            // The renderer needs this window to draw the tab strip into.
            this.TabRenderer = new CleanChromeTabRenderer(this);
        }
    }
}
