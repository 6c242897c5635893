using System;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.Login.UI;

namespace UFIDA.U8.Framework.Login.UIForm
{
    /// <summary>
    /// Asks the PIN of the user's certificate. OK closes it only once the device has signed with
    /// the PIN and the login server has accepted the signature; else the error is shown and the
    /// box stays open.
    /// </summary>
    public class FrmCAPin : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblPin;
        internal System.Windows.Forms.TextBox txtPin;
        internal System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;

        private UserData m_UserData;

        public FrmCAPin(UserData userData)
        {
            m_UserData = userData;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            U8ResService res = new U8ResService();
            this.lblPin = new System.Windows.Forms.Label();
            this.txtPin = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblPin.Location = new System.Drawing.Point(12, 18);
            this.lblPin.Size = new System.Drawing.Size(130, 20);
            this.lblPin.Text = res.GetResString("U8.AA.LoginBO.CAPin");
            this.txtPin.Location = new System.Drawing.Point(145, 15);
            this.txtPin.Size = new System.Drawing.Size(170, 20);
            this.txtPin.PasswordChar = '●';
            this.txtPin.TabIndex = 0;
            this.cmdOK.Location = new System.Drawing.Point(145, 53);
            this.cmdOK.Size = new System.Drawing.Size(80, 26);
            this.cmdOK.Text = res.GetResString("U8.AA.LoginBO.OK");
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.Location = new System.Drawing.Point(235, 53);
            this.cmdCancel.Size = new System.Drawing.Size(80, 26);
            this.cmdCancel.Text = res.GetResString("U8.AA.LoginBO.Cancel");
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.TabIndex = 2;
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(330, 93);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblPin, this.txtPin, this.cmdOK, this.cmdCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Name = "FrmCAPin";
            this.Text = res.GetResString("U8.AA.LoginBO.CAPinTitle") + " " + m_UserData.UserId;
            this.ResumeLayout(false);
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                new clsLogin().InternalValidateSignedData(m_UserData, this.txtPin.Text);
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex.StackTrace + "\n" + ex.Message);
                CustomMsgBox.ShowMsg(ex.Message);
                this.txtPin.Focus();
            }
        }
    }
}
