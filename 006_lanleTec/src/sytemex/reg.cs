/*
 * Registration dialog bound to this machine. On load it shows a machine ID: the first disk's PNP
 * device ID and size, plus the host name and a fixed suffix, hashed with MD5 and then MD5 again
 * over the hex text. Clicking the register button compares the typed code with resutl_code for the
 * form's version. On a match it saves the code to a "reg" file beside the executable, enables
 * button1 on an open form named "msgform", and closes.
 */
namespace sytemex
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Management;
    using System.Net;
    using System.Resources;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;

    public class reg : Form
    {
        private IContainer components;
        /// <summary>
        /// Supplied by the caller and mixed into resutl_code, so each version value expects a
        /// different code.
        /// </summary>
        private string version;

        public reg(string _version)
        {
            this.version = "";
            this.version = _version;
            this.InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Both sides are trimmed before comparing; the value saved to disk is the expected
                // code itself.
                if (this.txtpsw.Text.Trim() == resutl_code(this.version).Trim())
                {
                    try
                    {
                        System.IO.File.WriteAllText(Application.StartupPath + @"\reg", resutl_code(this.version));
                        System.Windows.Forms.MessageBox.Show("注册成功!");
                        // If no open form is named "msgform", the indexer gives null. The cast and
                        // lookup then throw, the catch below shows the error, and the file has
                        // already been written.
                        Button btn = (Button)Application.OpenForms["msgform"].Controls["button1"];
                        if (btn != null)
                            btn.Enabled = true;
                        this.Close();
                    }
                    catch (Exception exception)
                    {
                        System.Windows.Forms.MessageBox.Show(exception.Message.ToString());
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("注册ID错误!");
                }
            }
            catch (Exception exception2)
            {
                System.Windows.Forms.MessageBox.Show(exception2.Message.ToString());
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Only the first Win32_DiskDrive instance is used; the loop breaks once str is set. With
        /// no disks, only the host name and suffix remain.
        /// </summary>
        private static string G_HD()
        {
            string str = "";
            string str2 = "";
            foreach (ManagementObject obj2 in new ManagementClass("Win32_DiskDrive").GetInstances())
            {
                if (str != "")
                {
                    break;
                }
                str2 = obj2.Properties["Size"].Value.ToString();
                str = obj2.Properties["PNPDeviceID"].Value.ToString() + str2;
            }
            return (str.ToString() + Dns.GetHostName() + "安全管理平台同步备份软件");
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(reg));
            this.txtpsw = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.txtusername = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtpsw
            // 
            this.txtpsw.Location = new System.Drawing.Point(69, 29);
            this.txtpsw.Name = "txtpsw";
            this.txtpsw.PasswordChar = '*';
            this.txtpsw.Size = new System.Drawing.Size(299, 21);
            this.txtpsw.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(53, 12);
            this.label3.TabIndex = 7;
            this.label3.Text = "注册码：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 5;
            this.label2.Text = "ＩＤ：";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(293, 56);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 17;
            this.button2.Text = "关闭";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // txtusername
            // 
            this.txtusername.Location = new System.Drawing.Point(69, 6);
            this.txtusername.Name = "txtusername";
            this.txtusername.Size = new System.Drawing.Size(299, 21);
            this.txtusername.TabIndex = 15;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(212, 56);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 16;
            this.button1.Text = "注册";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // reg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 84);
            this.Controls.Add(this.txtusername);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtpsw);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "reg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "软件注册";
            this.Load += new System.EventHandler(this.reg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public static string jm_code()
        {
            string m_str = G_HD();
            MD5 md = MD5.Create();
            // The hash input is the UTF-16 bytes of the string (Encoding.Unicode).
            byte[] bb = md.ComputeHash(Encoding.Unicode.GetBytes(m_str)); //计算hash值
            string m_code_s = "";
            for (int i = 0; i < bb.Length; i++)
            {
                // "X" has no zero padding, so byte 0x0A adds "A" rather than "0A". The hex text
                // can be 16 to 32 characters long, and the second hash is taken over that text.
                m_code_s = m_code_s + bb[i].ToString("X");
            }
            byte[] cc = md.ComputeHash(Encoding.Unicode.GetBytes(m_code_s));
            string m_code = "";
            for (int s = 0; s < cc.Length; s++)
            {
                m_code = m_code + cc[s].ToString("X");
            }
            return m_code;
        }

        private void reg_Load(object sender, EventArgs e)
        {
            try
            {
                string m_str = jm_code();
                this.txtusername.Text = m_str;

            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(exception.Message.ToString());
            }
        }
        public static string resutl_code(string version_)
        {
            // Hashes the machine ID with the version appended, then turns each hex character into
            // a number.
            string m_str = jm_code() + version_;
            MD5 md = MD5.Create();
            byte[] bb = md.ComputeHash(Encoding.Unicode.GetBytes(m_str)); //计算hash值
            string m_code_s = "";
            for (int i = 0; i < bb.Length; i++)
            {
                m_code_s = m_code_s + bb[i].ToString("X");
            }
            string m_code = "";
            for (int s = 0; s < m_code_s.Length; s++)
            {
                char x = System.Convert.ToChar(m_code_s[s].ToString());
                // The formula equals s * (x - 1) + 18, with x the character code at position s.
                // Position 0 always adds "18"; '3' (code 51) at position 2 adds "118".
                int j = x * s - s + 18;
                m_code = m_code + j.ToString();
            }
            // Longer results keep only their last 40 digits; shorter ones are returned whole.
            if (m_code.Length > 40)
                m_code = m_code.Substring(m_code.Length - 40);
            return m_code;
        }

        #region 成员变量

        /// <summary>
        /// txtpsw takes the typed code masked with '*', and txtusername shows the machine ID filled
        /// in by reg_Load.
        /// </summary>
        private TextBox txtpsw;
        private Label label3;
        private Label label2;
        private Button button2;
        private TextBox txtusername;
        private Button button1;
        #endregion
    }
}
