/*
 * Shows a borderless, top-most window that tracks an update download by polling a Temp folder
 * under the current directory. A timer calls GetDownLoadState every second, and the constructor
 * also calls it once. It compares the expected lengths in Function.newFiles with the bytes found
 * on disk, then updates the tray hint through MainForm.DefaultForm and the size label, and
 * repaints the bar drawn in OnPaint. It calls Function.DownloadSuccess when SuccessDownLoadFiles
 * has as many entries as newFiles. Assemblies missing at run time are loaded from embedded
 * resources by a resolver that the constructor registers before building controls.
 */
using _pelroNix.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace _pelroNix
{
    public class DownLoading : Form
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static DownLoading DefaultForm;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// SC_MOVE + HTCAPTION makes the window manager start a caption-style drag, letting the
        /// user move this borderless window by pressing anywhere on it.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;

        /// <summary>
        /// Byte totals written by GetDownLoadState and read by OnPaint to size the blue bar.
        /// </summary>
        double NewFilesLength;
        double SuccessDownLoadFileLength;

        private IContainer components;
        private Label BackgroundDownLoadButton;
        private new Label CancelButton;
        private Label TitleText;
        private Label UpdateHint;
        private Label MinimizeButton;
        private Label DownLoadProgressText;
        private System.Windows.Forms.Timer DownLoadStateCheckTimer;

        public DownLoading()
        {
            DefaultForm = this;
            // The resolver is registered first so that any assembly load triggered while building
            // controls can already be served from resources.
            InitDll();
            InitializeComponent();
            // Must run after InitializeComponent because it wires and reads the labels; its first
            // GetDownLoadState call dereferences MainForm.DefaultForm, so that must already be
            // set.
            InitControl();
        }

        /// <summary>
        /// 初始化dll
        /// </summary>
        private void InitDll()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
            {
                string dllName = new AssemblyName(args.Name).Name + ".dll";
                string resourceName = Array.Find(GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(dllName));
                // Returning null lets normal resolution fail as it would without this handler.
                if (resourceName == null) return null;
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
        }

        /// <summary>
        /// 对界面进行初始化
        /// </summary>
        private void InitControl()
        {
            this.MouseDown += BackPanel_MouseDown;
            // Calling the leave handler directly gives each button its idle image before the mouse
            // ever touches it.
            UpdateButton_MouseLeave(BackgroundDownLoadButton, null);
            BackgroundDownLoadButton.MouseEnter += this.UpdateButton_MouseEnter;
            BackgroundDownLoadButton.MouseLeave += this.UpdateButton_MouseLeave;
            CancelButton_MouseLeave(CancelButton, null);
            CancelButton.MouseEnter += this.CancelButton_MouseEnter;
            CancelButton.MouseLeave += this.CancelButton_MouseLeave;
            GetDownLoadState();
        }

        private void BackPanel_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            // ReleaseCapture must come first, otherwise the form keeps the mouse capture and the
            // system move does not begin.
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
        }

        private void UpdateButton_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Resources.立即更新_2;
        }

        private void UpdateButton_MouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Resources.立即更新_1;
        }

        private void CancelButton_MouseEnter(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Resources.取消_2;
        }

        private void CancelButton_MouseLeave(object sender, EventArgs e)
        {
            ((Label)sender).BackgroundImage = Resources.取消_1;
        }

        /// <summary>
        /// 取消下载按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Each abort is attempted on its own, so an exception from one thread does not stop
            // the rest from being aborted.
            foreach (Thread thread in Function.ThreadPool)
            {
                try
                {
                    thread.Abort();
                }
                catch
                {

                }
            }
            Function.StartProgress();
            Application.Exit();
        }

        /// <summary>
        /// 后台下载按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundDownLoadButton_Click(object sender, EventArgs e)
        {
            this.Hide();
            // If Function.ApplicationIsRuning is set, the window is only hidden, and StartProgress
            // is not called again.
            if (Function.ApplicationIsRuning)
            {
                return;
            }
            Function.StartProgress();
        }

        /// <summary>
        /// 最小化按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The gray track is painted first at full width, and the blue fill is drawn over it in
            // the same rectangle.
            e.Graphics.DrawImage(Resources.进度条_灰色, new Rectangle(25, 146, 342, 12));
            if (NewFilesLength == SuccessDownLoadFileLength)
            {
                // Both totals at zero leaves an empty bar and avoids dividing 0 by 0.
                if (SuccessDownLoadFileLength == 0D)
                {
                    e.Graphics.DrawImage(Resources.进度条_蓝色, new Rectangle(25, 146, 0, 12));
                    return;
                }
                e.Graphics.DrawImage(Resources.进度条_蓝色, new Rectangle(25, 146, 342, 12));
                return;
            }
            // For example, 30 MB of 120 MB gives 0.25 × 342 = 85.5, and the cast truncates that to
            // 85 pixels.
            double width = (SuccessDownLoadFileLength / NewFilesLength) * 342;
            e.Graphics.DrawImage(Resources.进度条_蓝色, new Rectangle(25, 146, (int)width, 12));
        }


        /// <summary>
        /// 获取下载进度
        /// </summary>
        private void GetDownLoadState()
        {
            double allLength = 0, successLength = 0;
            foreach (FileMd5 fileMd5 in Function.newFiles)
            {
                allLength += fileMd5.Length;
                // A file under its plain Md5 name counts for its full expected length, while a
                // ".temp" file counts for the bytes it currently holds.
                if (File.Exists(Environment.CurrentDirectory + "\\Temp\\" + fileMd5.Md5))
                {
                    successLength += fileMd5.Length;
                }
                else if (File.Exists(Environment.CurrentDirectory + "\\Temp\\" + fileMd5.Md5 + ".temp"))
                {
                    // Skips a ".temp" file that disappears between the Exists check and the
                    // FileInfo read.
                    try
                    {
                        successLength += new FileInfo(Environment.CurrentDirectory + "\\Temp\\" + fileMd5.Md5 + ".temp").Length;
                    }
                    catch
                    {

                    }
                }
            }
            NewFilesLength = allLength;
            SuccessDownLoadFileLength = successLength;
            string hintText = "";
            // An empty newFiles list makes both totals zero and takes this branch, which avoids a
            // 0/0 percentage.
            if (successLength == allLength)
            {
                hintText = "下载完成";
            }
            else
            {
                // For example, 30 of 120 bytes formats as "已下载25.00%".
                hintText = "已下载" + (successLength / allLength).ToString("0.00%");
            }
            MainForm.DefaultForm.ChangeNotifyIconHintText(hintText);
            // For example, 31457280 bytes shows as "30.00M".
            DownLoadProgressText.Text = ((successLength / 1024 / 1024)).ToString("0.00") + "M/" + ((allLength / 1024 / 1024)).ToString("0.00") + "M";
            // Forces OnPaint to redraw the bar with the totals just stored.
            this.Invalidate();
            // Complete once every file is checked and moved to its Md5 name, not when the last
            // ".temp" has all its bytes.
            if (Function.SuccessDownLoadFiles.Count == Function.newFiles.Count)
            {
                Function.DownloadSuccess();
            }
        }

        private void DownLoadStateCheckTimer_Tick(object sender, EventArgs e)
        {
            GetDownLoadState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer starts enabled at 1000 ms, so polling begins as soon as the form exists. It is
        /// added to components so that Dispose releases it. TransparencyKey equals BackColor, so
        /// any pixels of that color become see-through.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DownLoading));
            this.BackgroundDownLoadButton = new Label();
            this.CancelButton = new Label();
            this.TitleText = new Label();
            this.UpdateHint = new Label();
            this.MinimizeButton = new Label();
            this.DownLoadProgressText = new Label();
            this.DownLoadStateCheckTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // BackgroundDownLoadButton
            // 
            this.BackgroundDownLoadButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.BackgroundDownLoadButton.BackColor = Color.Transparent;
            this.BackgroundDownLoadButton.BackgroundImageLayout = ImageLayout.Stretch;
            this.BackgroundDownLoadButton.FlatStyle = FlatStyle.Flat;
            this.BackgroundDownLoadButton.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.BackgroundDownLoadButton.ForeColor = Color.White;
            this.BackgroundDownLoadButton.Location = new Point(191, 248);
            this.BackgroundDownLoadButton.Name = "BackgroundDownLoadButton";
            this.BackgroundDownLoadButton.Size = new Size(85, 30);
            this.BackgroundDownLoadButton.TabIndex = 0;
            this.BackgroundDownLoadButton.Text = "后台下载";
            this.BackgroundDownLoadButton.TextAlign = ContentAlignment.MiddleCenter;
            this.BackgroundDownLoadButton.Click += new EventHandler(this.BackgroundDownLoadButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CancelButton.BackColor = Color.Transparent;
            this.CancelButton.BackgroundImageLayout = ImageLayout.Stretch;
            this.CancelButton.FlatStyle = FlatStyle.Flat;
            this.CancelButton.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.CancelButton.ForeColor = Color.White;
            this.CancelButton.Location = new Point(282, 248);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new Size(85, 30);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "取消";
            this.CancelButton.TextAlign = ContentAlignment.MiddleCenter;
            this.CancelButton.Click += new EventHandler(this.CancelButton_Click);
            // 
            // TitleText
            // 
            this.TitleText.AutoSize = true;
            this.TitleText.BackColor = Color.Transparent;
            this.TitleText.ForeColor = Color.White;
            this.TitleText.Location = new Point(30, 9);
            this.TitleText.Name = "TitleText";
            this.TitleText.Size = new Size(100, 21);
            this.TitleText.TabIndex = 4;
            this.TitleText.Text = "ARVR云设计";
            // 
            // UpdateHint
            // 
            this.UpdateHint.BackColor = Color.Transparent;
            this.UpdateHint.ForeColor = Color.White;
            this.UpdateHint.Location = new Point(25, 102);
            this.UpdateHint.Name = "UpdateHint";
            this.UpdateHint.Size = new Size(342, 41);
            this.UpdateHint.TabIndex = 7;
            this.UpdateHint.Text = "正在下载更新文件，请稍后...";
            // 
            // MinimizeButton
            // 
            this.MinimizeButton.BackColor = Color.Transparent;
            this.MinimizeButton.BackgroundImageLayout = ImageLayout.Center;
            this.MinimizeButton.FlatStyle = FlatStyle.Flat;
            this.MinimizeButton.Location = new Point(325, 8);
            this.MinimizeButton.Name = "MinimizeButton";
            this.MinimizeButton.Size = new Size(50, 21);
            this.MinimizeButton.TabIndex = 8;
            this.MinimizeButton.Click += new EventHandler(this.MinimizeButton_Click);
            // 
            // DownLoadProgressText
            // 
            this.DownLoadProgressText.BackColor = Color.Transparent;
            this.DownLoadProgressText.ForeColor = Color.White;
            this.DownLoadProgressText.Location = new Point(191, 159);
            this.DownLoadProgressText.Name = "DownLoadProgressText";
            this.DownLoadProgressText.Size = new Size(176, 28);
            this.DownLoadProgressText.TabIndex = 9;
            this.DownLoadProgressText.Text = "0M/0M";
            this.DownLoadProgressText.TextAlign = ContentAlignment.MiddleRight;
            // 
            // DownLoadStateCheckTimer
            // 
            this.DownLoadStateCheckTimer.Enabled = true;
            this.DownLoadStateCheckTimer.Interval = 1000;
            this.DownLoadStateCheckTimer.Tick += new EventHandler(this.DownLoadStateCheckTimer_Tick);
            // 
            // DownLoading
            // 
            this.AutoScaleDimensions = new SizeF(10F, 21F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(39, 50, 55);
            this.BackgroundImage = Resources.更新背景_2;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(395, 302);
            this.Controls.Add(this.DownLoadProgressText);
            this.Controls.Add(this.MinimizeButton);
            this.Controls.Add(this.BackgroundDownLoadButton);
            this.Controls.Add(this.UpdateHint);
            this.Controls.Add(this.TitleText);
            this.Controls.Add(this.CancelButton);
            this.DoubleBuffered = true;
            this.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(5);
            this.Name = "DownLoading";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ARVR云设计";
            this.TopMost = true;
            this.TransparencyKey = Color.FromArgb(39, 50, 55);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
