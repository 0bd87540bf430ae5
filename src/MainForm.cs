/*
 * Invisible main window that owns the message loop and the tray icon. Once shown, it hides, opens
 * the download window and starts the update. A 500 ms timer drains commands that other copies of
 * the program queue in the static OperateList. The constructor sets DefaultForm so other code can
 * reach the single instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace _pelroNix
{
    /// <summary>
    /// 主窗体: 自身不显示, 持有托盘图标, 打开下载窗口并执行其他实例发来的命令
    /// </summary>
    public class MainForm : Form
    {
        public static MainForm DefaultForm;
        /// <summary>
        /// 其他实例通过socket发来的命令, 由OperateTimer在界面线程中取出
        /// </summary>
        public static List<OperationCommand> OperateList = new List<OperationCommand>();

        private IContainer components;
        private NotifyIcon TrayIcon;
        private Timer OperateTimer;

        public MainForm()
        {
            DefaultForm = this;
            InitializeComponent();
        }

        /// <summary>
        /// 修改托盘图标的提示文字
        /// </summary>
        public void ChangeNotifyIconHintText(string text)
        {
            TrayIcon.Text = text;
        }

        /// <summary>
        /// 主窗体显示后立即隐藏, 打开下载窗口并开始下载
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // With Opacity 0 and no taskbar entry the window never appears. Application.Run still
            // keeps the message loop alive through it.
            this.Hide();
            new DownLoading().Show();
            Function.StartUpdate();
        }

        private void OperateTimer_Tick(object sender, EventArgs e)
        {
            // Commands are taken from the front, so they run in arrival order. Unknown indexes are
            // dropped, and index 1 does nothing once the download window is disposed.
            while (OperateList.Count > 0)
            {
                OperationCommand command = OperateList[0];
                OperateList.RemoveAt(0);
                //1: 重新显示下载窗口
                if (command.Index == 1 && DownLoading.DefaultForm != null && !DownLoading.DefaultForm.IsDisposed)
                {
                    DownLoading.DefaultForm.Show();
                    DownLoading.DefaultForm.WindowState = FormWindowState.Normal;
                    DownLoading.DefaultForm.Activate();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The tray icon and timer were created in this container, so both are released
                // here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.TrayIcon = new NotifyIcon(this.components);
            this.OperateTimer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // TrayIcon
            // 
            this.TrayIcon.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.TrayIcon.Text = "ARVR云设计";
            this.TrayIcon.Visible = true;
            // 
            // OperateTimer
            // 
            this.OperateTimer.Enabled = true;
            this.OperateTimer.Interval = 500;
            this.OperateTimer.Tick += new EventHandler(this.OperateTimer_Tick);
            // 
            // MainForm
            // 
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "MainForm";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.Text = "ARVR云设计";
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.ResumeLayout(false);
        }
    }
}
