/*
 * Shows a borderless, topmost notice at the bottom-right of the working area once downloads
 * finish, and carries out the last step of the update. The constructor stores itself in
 * DefaultForm so Function.DownloadSuccess can reuse it, then sets the position, hooks assembly
 * resolution, builds the controls and wires them up. If the target program named in CurrentInfo is
 * not running, InitControl copies the staged files into place at once and changes the text.
 * Otherwise the designer text stays. Clicking OK starts the target when it is not running and
 * exits, and the timer exits the application after 10 seconds if nothing is clicked.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace _pelroNix
{
    public partial class DownLoadingSuccess : Form
    {
        public static DownLoadingSuccess DefaultForm;
        public DownLoadingSuccess()
        {
            // Set before anything else so that Function.DownloadSuccess can find this instance
            // through DefaultForm.
            DefaultForm = this;
            Rectangle rect = Screen.GetWorkingArea(this);//获取屏幕宽度和高度
            // The offsets leave room for the 320x356 client size set in InitializeComponent; a
            // 1920x1040 working area puts the top-left at (1595, 683). The designer sets
            // StartPosition to Manual, so this location is kept.
            this.Location = new Point(rect.Width - 325, rect.Height - 357);
            // Registered before InitializeComponent so that any assembly needed while the controls
            // are built can come from this assembly's manifest resources.
            InitDll();
            InitializeComponent();
            InitControl();
            
        }

        private void InitDll()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // The requested assembly maps to the first resource name ending in its simple name
                // plus .dll. Returning null tells the runtime that this handler could not resolve
                // it.
                string resourceName = new AssemblyName(args.Name).Name + ".dll";
                string resource = Array.Find(this.GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(resourceName));
                if (resource == null) return null;
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    Byte[] assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
        }
        private void InitControl()
        {
            this.MouseDown += new MouseEventHandler(this.BackPanel_MouseDown);
            this.TopMost = true;
            // Applies the resting image to OKButton by hand, because no MouseLeave has fired yet.
            UpdateButton_MouseLeave(OKButton, null);
            OKButton.MouseEnter += UpdateButton_MouseEnter;
            OKButton.MouseLeave += UpdateButton_MouseLeave;
            // When the target program is not running, the staged files can be overwritten now. The
            // first line then reports a finished update and the second line is cleared.
            if (!Function.ApplicationIsRuning)
            {
                Function.OverrideFile();
                UpdatingHint1.Text = "更新成功!";
                UpdatingHint2.Text = "";
            }
            // Stop followed by Start restarts the countdown, so the full interval counts from the
            // end of setup.
            AutoCloseTimer.Stop();
            AutoCloseTimer.Start();
        }
        

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        /// <summary>
        /// 拖动界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackPanel_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            // Adding HTCAPTION to SC_MOVE makes the system treat the press as a drag on a title
            // bar, so the borderless window follows the mouse. Capture is released first so the
            // system can take the mouse.
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }

        //更新按钮
        private void UpdateButton_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Properties.Resources.立即更新_2;
        }
        /// <summary>
        /// Shared by the MouseLeave event and the first call in InitControl. It casts sender to
        /// Label, so it works only for Label controls.
        /// </summary>
        private void UpdateButton_MouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Properties.Resources.立即更新_1;
        }
        //取消按钮
        private void CancelButton_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Properties.Resources.取消_2;
        }
        private void CancelButton_MouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Properties.Resources.取消_1;
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // InitStart reloads ini.conf, which OverrideFile has just replaced, so TryStart uses
            // the StartFileName from the new config.
            if (!Function.ApplicationIsRuning)
            {
                Function.InitStart();
                Function.TryStart();
            }            
            Application.Exit();
        }

        /// <summary>
        /// Exits the whole application, not just this form, once the designer's interval has
        /// passed.
        /// </summary>
        private void AutoCloseTimer_Tick(object sender, EventArgs e)
        {
            //关闭应用
            Application.Exit();
        }
    }
}
