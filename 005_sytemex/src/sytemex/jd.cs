using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace sytemex
{
    /// <summary>
    /// 进度窗口：导出/删除日志(export_log、del_log)时显示，按名称"jd"查找 progressBar1
    /// </summary>
    public class jd : Form
    {
        private IContainer components = null;
        private ProgressBar progressBar1;

        public jd()
        {
            InitializeComponent();
        }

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
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(12, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(300, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // jd
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 47);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "jd";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "请稍候...";
            this.ResumeLayout(false);
        }
    }
}
