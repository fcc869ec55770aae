// Stand-in for the EasyTabs library, which no package registry here serves: a small working tab
// strip written from this program's own calls, with only the members that it uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EasyTabs
{
    public class TitleBarTab
    {
        public TitleBarTab(TitleBarTabs parent) { Parent = parent; }

        public TitleBarTabs Parent { get; set; }
        public Form Content { get; set; }
        public string Caption { get; set; }
        public Icon Icon { get; set; }

        public event CancelEventHandler Closing;

        internal void OnClosing(CancelEventArgs e) { Closing?.Invoke(this, e); }
    }

    /// <summary>
    /// In this stub the tabs are drawn in a strip at the top of the client area, unlike EasyTabs,
    /// which draws them into the window's title bar.
    /// </summary>
    public class TitleBarTabs : Form
    {
        private int selectedTabIndex = -1;

        // Docked tab contents fill the client area below the strip.
        public TitleBarTabs() { Padding = new Padding(0, ChromeTabRenderer.TabHeight, 0, 0); }

        public List<TitleBarTab> Tabs { get; } = new List<TitleBarTab>();
        public ChromeTabRenderer TabRenderer { get; set; }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                for (int i = 0; i < Tabs.Count; i++)
                {
                    Tabs[i].Content.Parent = this;
                    Tabs[i].Content.Visible = i == value;
                }
                RedrawTabs();
            }
        }

        public void RedrawTabs()
        {
            Invalidate(new Rectangle(0, 0, ClientSize.Width, ChromeTabRenderer.TabHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TabRenderer?.Render(Tabs, e.Graphics, Point.Empty, PointToClient(Cursor.Position));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            RedrawTabs();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int i = e.X / ChromeTabRenderer.TabWidth;
            // In this stub a click on the add button does nothing, because it lies past the last
            // tab; in EasyTabs that click creates and opens a new tab.
            if (e.Y >= ChromeTabRenderer.TabHeight || i >= Tabs.Count)
            {
                return;
            }
            if (e.X % ChromeTabRenderer.TabWidth < ChromeTabRenderer.TabWidth - ChromeTabRenderer.CloseWidth)
            {
                SelectedTabIndex = i;
                return;
            }
            CancelEventArgs args = new CancelEventArgs();
            Tabs[i].OnClosing(args);
            if (args.Cancel)
            {
                return;
            }
            Tabs.RemoveAt(i);
            if (Tabs.Count == 0)
            {
                Close();
                return;
            }
            SelectedTabIndex = Math.Min(selectedTabIndex > i ? selectedTabIndex - 1 : selectedTabIndex, Tabs.Count - 1);
        }
    }

    public class ChromeTabRenderer
    {
        internal const int TabWidth = 200, TabHeight = 30, CloseWidth = 24;
        private readonly TitleBarTabs parentWindow;

        public ChromeTabRenderer(TitleBarTabs parentWindow) { this.parentWindow = parentWindow; }

        public bool ShowAddButton { get; set; } = true;

        public virtual void Render(List<TitleBarTab> tabs, Graphics graphicsContext, Point offset, Point cursor, bool forceRedraw = false)
        {
            Rectangle area = new Rectangle(offset.X, offset.Y, TabWidth - 2, TabHeight);
            for (int i = 0; i < tabs.Count; i++, area.X += TabWidth)
            {
                graphicsContext.FillRectangle(i == parentWindow.SelectedTabIndex ? Brushes.SteelBlue : area.Contains(cursor) ? Brushes.Gray : Brushes.DimGray, area);
                graphicsContext.DrawIcon(tabs[i].Icon, new Rectangle(area.X + 7, area.Y + 7, 16, 16));
                graphicsContext.DrawString(tabs[i].Caption, parentWindow.Font, Brushes.White, area.X + 28, area.Y + 8);
                graphicsContext.DrawString("x", parentWindow.Font, Brushes.White, area.Right - CloseWidth + 6, area.Y + 8);
            }
            area.Width = TabHeight;
            if (ShowAddButton)
            {
                graphicsContext.FillRectangle(area.Contains(cursor) ? Brushes.Gray : Brushes.DimGray, area);
                graphicsContext.DrawString("+", parentWindow.Font, Brushes.White, area.X + 10, area.Y + 8);
            }
        }
    }
}
