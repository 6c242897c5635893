using System;
using System.Drawing;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace UFidaLoginOverAll.Forms
{
    /// <summary>
    /// Asks for a new password twice. OK closes it only when both match and the password meets
    /// the policy (SecurityPolicyHead) it was opened with.
    /// </summary>
    public class FrmPassword : System.Windows.Forms.Form
    {
        #region Designer Controls
        private System.Windows.Forms.Label lblNew;
        private System.Windows.Forms.Label lblConfirm;
        internal System.Windows.Forms.TextBox txtNew;
        internal System.Windows.Forms.TextBox txtConfirm;
        internal System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
        #endregion

        private SecurityPolicyHead m_Policy;

        public FrmPassword(object policy)
        {
            m_Policy = (SecurityPolicyHead)policy;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            U8ResService res = new U8ResService();
            this.lblNew = new System.Windows.Forms.Label();
            this.lblConfirm = new System.Windows.Forms.Label();
            this.txtNew = new System.Windows.Forms.TextBox();
            this.txtConfirm = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblNew.Location = new System.Drawing.Point(12, 18);
            this.lblNew.Size = new System.Drawing.Size(130, 20);
            this.lblNew.Text = res.GetResString("U8.AA.LoginBO.NewPassword");
            this.txtNew.Location = new System.Drawing.Point(145, 15);
            this.txtNew.Size = new System.Drawing.Size(170, 20);
            this.txtNew.PasswordChar = '●';
            this.txtNew.TabIndex = 0;
            this.lblConfirm.Location = new System.Drawing.Point(12, 50);
            this.lblConfirm.Size = new System.Drawing.Size(130, 20);
            this.lblConfirm.Text = res.GetResString("U8.AA.LoginBO.ConfirmPassword");
            this.txtConfirm.Location = new System.Drawing.Point(145, 47);
            this.txtConfirm.Size = new System.Drawing.Size(170, 20);
            this.txtConfirm.PasswordChar = '●';
            this.txtConfirm.TabIndex = 1;
            this.cmdOK.Location = new System.Drawing.Point(145, 85);
            this.cmdOK.Size = new System.Drawing.Size(80, 26);
            this.cmdOK.Text = res.GetResString("U8.AA.LoginBO.OK");
            this.cmdOK.TabIndex = 2;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.Location = new System.Drawing.Point(235, 85);
            this.cmdCancel.Size = new System.Drawing.Size(80, 26);
            this.cmdCancel.Text = res.GetResString("U8.AA.LoginBO.Cancel");
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.TabIndex = 3;
            this.AcceptButton = this.cmdOK;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(330, 125);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblNew, this.txtNew, this.lblConfirm, this.txtConfirm, this.cmdOK, this.cmdCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "FrmPassword";
            this.Text = res.GetResString("U8.AA.LoginBO.ChangePassword");
            this.ResumeLayout(false);
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (this.txtNew.Text != this.txtConfirm.Text)
            {
                CustomMsgBox.ShowMsg(new U8ResService().GetResString("U8.AA.LoginBO.PasswordNotMatch"));
                this.txtConfirm.Focus();
                return;
            }
            if (this.txtNew.Text.Length < m_Policy.MinLength || SecurityPolicy.checkEffectiveBitSize(this.txtNew.Text) < m_Policy.MinSecurityLevel)
            {
                CustomMsgBox.ShowMsg(new U8ResService().GetResFormatString("U8.AA.LoginBO.PasswordTooWeak", new object[] { m_Policy.MinLength }));
                this.txtNew.Focus();
                return;
            }
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The new password.
        /// </summary>
        public string getPass()
        {
            return this.txtNew.Text;
        }
    }
}
