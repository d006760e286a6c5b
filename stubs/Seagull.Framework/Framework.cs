// Replacement for the managed framework library: help path, a window-handle wrapper for owning
// dialogs, and the splash screen (a plain Form).
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
    public static class HelpUtility
    {
        public static string HelpPath { get; set; }
    }

    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}

namespace Seagull.Framework.About
{
    public class Splash : Form
    {
        private static Splash instance;
        private readonly Label title = new Label { Name = "Title", Dock = DockStyle.Top, Height = 48, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Label data = new Label { Name = "Data", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public Splash()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Size = new Size(400, 200);
            Controls.Add(data);
            Controls.Add(title);
        }

        /// <summary>
        /// The splash, made on first use; a new one is made after the last was closed.
        /// </summary>
        public static Splash Instance => instance ?? (instance = new Splash());

        public string Title { get => title.Text; set => title.Text = value; }

        public bool CloseOnDeactivate { get; set; }

        public void CenterOnScreen()
        {
            StartPosition = FormStartPosition.CenterScreen;
            CenterToScreen();
        }

        /// <summary>
        /// Shows the running program's version under the title.
        /// </summary>
        public void CollectData()
        {
            data.Text = (Assembly.GetEntryAssembly() ?? typeof(Splash).Assembly).GetName().Version.ToString();
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (CloseOnDeactivate)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (instance == this)
            {
                instance = null;
            }
            base.Dispose(disposing);
        }
    }
}
