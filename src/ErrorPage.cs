/*
 * Borderless dark window with a title, a message picked by the constructor flag, and a label used
 * as a close button that hands closing to Function.CloseErrorPage.
 */
using _pelroNix.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace _pelroNix
{
    /// <summary>
    /// 无法启动程序时显示的错误页
    /// </summary>
    public class ErrorPage : Form
    {
        private Label TitleText;
        private Label ErrorHint;
        private Label CloseButton;

        /// <param name="internetError">true: 网络连接失败; false: 程序无法启动</param>
        public ErrorPage(bool internetError)
        {
            InitializeComponent();
            // The text is set after InitializeComponent because the designer leaves ErrorHint
            // empty.
            ErrorHint.Text = internetError ? "网络连接失败，请检查网络后重试。" : "程序无法启动，请重新安装。";
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Function.CloseErrorPage();
        }

        private void InitializeComponent()
        {
            this.TitleText = new Label();
            this.ErrorHint = new Label();
            this.CloseButton = new Label();
            this.SuspendLayout();
            // 
            // TitleText
            // 
            this.TitleText.AutoSize = true;
            this.TitleText.ForeColor = Color.White;
            this.TitleText.Location = new Point(30, 9);
            this.TitleText.Name = "TitleText";
            this.TitleText.Text = "ARVR云设计";
            // 
            // ErrorHint
            // 
            this.ErrorHint.ForeColor = Color.White;
            this.ErrorHint.Location = new Point(25, 60);
            this.ErrorHint.Name = "ErrorHint";
            this.ErrorHint.Size = new Size(342, 60);
            // 
            // CloseButton
            // 
            this.CloseButton.BackgroundImage = Resources.取消_1;
            this.CloseButton.BackgroundImageLayout = ImageLayout.Stretch;
            this.CloseButton.ForeColor = Color.White;
            this.CloseButton.Location = new Point(282, 140);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(85, 30);
            this.CloseButton.Text = "关闭";
            this.CloseButton.TextAlign = ContentAlignment.MiddleCenter;
            this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
            // 
            // ErrorPage
            // 
            this.AutoScaleDimensions = new SizeF(10F, 21F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(39, 50, 55);
            this.ClientSize = new Size(395, 190);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.ErrorHint);
            this.Controls.Add(this.TitleText);
            this.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ErrorPage";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ARVR云设计";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
