using System;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace UFIDA.U8.Framework.Login.UIForm
{
    /// <summary>
    /// Tells, after a sign-in, that the serial of this workstation is not registered on the
    /// login server.
    /// </summary>
    public class FrmRegSerialNum : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button cmdOK;

        public FrmRegSerialNum()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            U8ResService res = new U8ResService();
            this.lblMessage = new System.Windows.Forms.Label();
            this.cmdOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblMessage.Location = new System.Drawing.Point(12, 12);
            this.lblMessage.Size = new System.Drawing.Size(336, 60);
            this.lblMessage.Text = res.GetResString("U8.AA.LoginBO.UnRegSerialNum");
            this.cmdOK.Location = new System.Drawing.Point(268, 80);
            this.cmdOK.Size = new System.Drawing.Size(80, 26);
            this.cmdOK.Text = res.GetResString("U8.AA.LoginBO.OK");
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.AcceptButton = this.cmdOK;
            this.ClientSize = new System.Drawing.Size(360, 118);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblMessage, this.cmdOK });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Name = "FrmRegSerialNum";
            this.Text = res.GetResString("U8.AA.LoginBO.UnRegSerialNumTitle");
            this.ResumeLayout(false);
        }
    }
}
