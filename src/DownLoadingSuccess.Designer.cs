namespace _pelroNix
{
    partial class DownLoadingSuccess
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownLoadingSuccess));
            this.OKButton = new System.Windows.Forms.Label();
            this.UpdatingHint1 = new System.Windows.Forms.Label();
            this.AutoCloseTimer = new System.Windows.Forms.Timer(this.components);
            this.UpdatingHint2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OKButton.BackColor = System.Drawing.Color.Transparent;
            this.OKButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.OKButton.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.OKButton.ForeColor = System.Drawing.Color.White;
            this.OKButton.Location = new System.Drawing.Point(228, 320);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(84, 30);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "好的";
            this.OKButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // UpdatingHint1
            // 
            this.UpdatingHint1.AutoSize = true;
            this.UpdatingHint1.BackColor = System.Drawing.Color.Transparent;
            this.UpdatingHint1.ForeColor = System.Drawing.Color.White;
            this.UpdatingHint1.Location = new System.Drawing.Point(38, 237);
            this.UpdatingHint1.Name = "UpdatingHint1";
            this.UpdatingHint1.Size = new System.Drawing.Size(79, 21);
            this.UpdatingHint1.TabIndex = 4;
            this.UpdatingHint1.Text = "下载完毕!";
            // 
            // AutoCloseTimer
            // 
            this.AutoCloseTimer.Enabled = true;
            this.AutoCloseTimer.Interval = 10000;
            this.AutoCloseTimer.Tick += new System.EventHandler(this.AutoCloseTimer_Tick);
            // 
            // UpdatingHint2
            // 
            this.UpdatingHint2.AutoSize = true;
            this.UpdatingHint2.BackColor = System.Drawing.Color.Transparent;
            this.UpdatingHint2.ForeColor = System.Drawing.Color.White;
            this.UpdatingHint2.Location = new System.Drawing.Point(38, 265);
            this.UpdatingHint2.Name = "UpdatingHint2";
            this.UpdatingHint2.Size = new System.Drawing.Size(202, 21);
            this.UpdatingHint2.TabIndex = 5;
            this.UpdatingHint2.Text = "将在下次启动时进行更新。";
            // 
            // DownLoadingSuccess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(39)))), ((int)(((byte)(50)))), ((int)(((byte)(55)))));
            this.BackgroundImage = global::_pelroNix.Properties.Resources.已更新背景;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(320, 356);
            this.Controls.Add(this.UpdatingHint2);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.UpdatingHint1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "DownLoadingSuccess";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ARVR云设计";
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.FromArgb(((int)(((byte)(39)))), ((int)(((byte)(50)))), ((int)(((byte)(55)))));
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label OKButton;
        private System.Windows.Forms.Label UpdatingHint1;
        private System.Windows.Forms.Timer AutoCloseTimer;
        private System.Windows.Forms.Label UpdatingHint2;
    }
}
