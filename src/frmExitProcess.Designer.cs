namespace SelsaRo.U8.Framework.Login.UI
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using System.Globalization;

    public class FrmExitProcess : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblDes;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Label lblSecond;
        private SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar graWaitingBar;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblDesEx;
        private System.Windows.Forms.Timer timer;
        private static int m_RemainTime;
        private string m_secondDes;  

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmExitProcess));
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.graWaitingBar = new SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar();
            this.lblSecond = new System.Windows.Forms.Label();
            this.lblDesEx = new System.Windows.Forms.Label();
            this.lblDes = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AccessibleDescription = null;
            this.panel1.AccessibleName = null;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.graWaitingBar);
            this.panel1.Controls.Add(this.lblSecond);
            this.panel1.Controls.Add(this.lblDesEx);
            this.panel1.Controls.Add(this.lblDes);
            this.panel1.Font = null;
            this.panel1.Name = "panel1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.AccessibleDescription = null;
            this.pictureBox1.AccessibleName = null;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.BackgroundImage = null;
            this.pictureBox1.Font = null;
            this.pictureBox1.ImageLocation = null;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // graWaitingBar
            // 
            this.graWaitingBar.AccessibleDescription = null;
            this.graWaitingBar.AccessibleName = null;
            resources.ApplyResources(this.graWaitingBar, "graWaitingBar");
            this.graWaitingBar.BackColor = System.Drawing.Color.White;
            this.graWaitingBar.BackgroundImage = null;
            this.graWaitingBar.Font = null;
            this.graWaitingBar.GradientColor1 = System.Drawing.Color.White;
            this.graWaitingBar.GradientColor2 = System.Drawing.Color.Violet;
            this.graWaitingBar.Interval = 10;
            this.graWaitingBar.Name = "graWaitingBar";
            this.graWaitingBar.ScrollWAY = SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar.SCROLLGRADIENTALIGN.SGA_LEFT2RIGHT;
            this.graWaitingBar.Speed = 5;
            // 
            // lblSecond
            // 
            this.lblSecond.AccessibleDescription = null;
            this.lblSecond.AccessibleName = null;
            resources.ApplyResources(this.lblSecond, "lblSecond");
            this.lblSecond.BackColor = System.Drawing.Color.Transparent;
            this.lblSecond.Font = null;
            this.lblSecond.Name = "lblSecond";
            // 
            // lblDesEx
            // 
            this.lblDesEx.AccessibleDescription = null;
            this.lblDesEx.AccessibleName = null;
            resources.ApplyResources(this.lblDesEx, "lblDesEx");
            this.lblDesEx.BackColor = System.Drawing.Color.Transparent;
            this.lblDesEx.Font = null;
            this.lblDesEx.Name = "lblDesEx";
            // 
            // lblDes
            // 
            this.lblDes.AccessibleDescription = null;
            this.lblDes.AccessibleName = null;
            resources.ApplyResources(this.lblDes, "lblDes");
            this.lblDes.BackColor = System.Drawing.Color.Transparent;
            this.lblDes.Font = null;
            this.lblDes.Name = "lblDes";
            // 
            // FrmExitProcess
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmExitProcess";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        public FrmExitProcess(int remainTime, int type, string language)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture  = new System.Globalization.CultureInfo(language, false);
            //
            // Required for Windows Form Designer support.
            //
            InitializeComponent();
            lblDes.Text = lblDes.Text.Replace("#", remainTime.ToString());
            lblDesEx.Text = lblDesEx.Text.Replace("#", remainTime.ToString());
            if (type == 0)
                lblDes.Visible = true;
            else
                lblDesEx.Visible = true;
            m_secondDes = lblSecond.Text;
            lblSecond.Text = m_secondDes.Replace("#", remainTime.ToString());
            m_RemainTime = remainTime;
            this.BringToFront();
            CommonFunction.SetForegroundWindow(this.Handle);
            CommonFunction.SetActiveWindow(this.Handle);
            CommonFunction.SwitchToThisWindow(this.Handle, true);
            StartTimer();
        }

        void refreshRemainTime(object myObject, EventArgs myEventArgs)
        {
            m_RemainTime--;
            if (m_RemainTime > 0)
                lblSecond.Text = m_secondDes.Replace("#", m_RemainTime.ToString());
            else
            {
                StopTimer();
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Process.GetCurrentProcess().Kill();
            }
        }

        internal void StartTimer()
        {
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(this.refreshRemainTime);
            timer.Enabled = true;
        }

        internal void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        public void Dispose()
        {
            StopTimer();
            base.Dispose();
        }

    }
}
