/*
 * Borderless dark startup window showing only a title and a fixed checking-for-updates hint, with
 * no logic.
 */
using System.Drawing;
using System.Windows.Forms;

namespace _pelroNix
{
    /// <summary>
    /// 检查更新时显示的启动窗口
    /// </summary>
    public class Splash : Form
    {
        private Label TitleText;
        private Label HintText;

        public Splash()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.TitleText = new Label();
            this.HintText = new Label();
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
            // HintText
            // 
            this.HintText.ForeColor = Color.White;
            this.HintText.Location = new Point(25, 60);
            this.HintText.Name = "HintText";
            this.HintText.Size = new Size(342, 41);
            this.HintText.Text = "正在检查更新...";
            // 
            // Splash
            // 
            this.AutoScaleDimensions = new SizeF(10F, 21F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(39, 50, 55);
            this.ClientSize = new Size(395, 130);
            this.Controls.Add(this.HintText);
            this.Controls.Add(this.TitleText);
            this.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Splash";
            this.Text = "ARVR云设计";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
