using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;
using System.Threading;
using selsaro.SiteStore.logon.component.AuthenticationLib;
using System.Text;
using System.Collections.Generic;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.DateTimePicker;
using UFidaLoginOverAll.Forms;
namespace SelsaRo.U8.Framework.Login.UI
{
	internal class FrmLogin : System.Windows.Forms.Form
	{
        #region AfterServerCompleted

        /// <summary>
        /// Raised by cboDomains_Validated every time the app server box passes validation, whether
        /// or not its text changed.
        /// </summary>
        public delegate void AfterAppServerHandler();
        public event AfterAppServerHandler AfterAppServerDone;

        #endregion

        #region EncryptStringCompleted

        /// <summary>
        /// Raised on the worker thread, not the UI thread, just before GetDataSource. Whatever a
        /// handler leaves in the args' DesValue and uuid becomes the Password and uuid sent to the
        /// server.
        /// </summary>
        public delegate void EncryptStringHandler(object sender, CryptographEventArgs args);
        public event EncryptStringHandler EncryptStringDone;

        #endregion

        #region RefreshDataSource
        public delegate void RefreshDataSourceHandler(List<object> alDataSource);
		/// <summary>
		/// Bound to fillDataSource in the constructor and called only through BeginInvoke from the
		/// worker thread, so the combo is filled on the UI thread.
		/// </summary>
		private RefreshDataSourceHandler RefreshDataSourceDone;

        #endregion

        #region Designer Controls

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmdSubmit;
        private System.Windows.Forms.Button cmdCancel;
        internal System.Windows.Forms.TextBox txtUser;
        internal System.Windows.Forms.TextBox txtPWD;
        private System.Windows.Forms.Label label5;
        internal System.Windows.Forms.ComboBox cboDomains;
        internal System.Windows.Forms.ComboBox cboDataSource;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label lblDataSource;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.PictureBox pic;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.HelpProvider helpP;
        private System.Windows.Forms.ToolTip tTip;
        #endregion

        #region Fields

        protected selsaro.VariousTech.securityAndCreditIdentity.AuthenticationMode m_authenMode;
		public selsaro.VariousTech.securityAndCreditIdentity.AuthenticationMode authenMode
		{
			get
			{
				return this.m_authenMode;
			}
		}

		/// <summary>
		/// Assigned only in cmdSubmit_Click, from cboDomains.Text, after the non-empty check on the
		/// app server.
		/// </summary>
		protected string m_domain;
		
		//获取登录的域名
		public string domainName
		{
			get
			{
				return this.m_domain;
			}
		}

		/// <summary>
		/// Holds the PhysicsName (the combo's ValueMember) of the chosen data source. It starts
		/// from UserData, follows user selection and fillDataSource, and is cleared when the app
		/// server changes.
		/// </summary>
		protected string m_dataSource;
		
		//获取数据源
		public string dataSource
		{
			get
			{
				return this.m_dataSource;
			}
		}

        /// <summary>
        /// The caller's UserData after the constructor has adjusted it. The worker reads
        /// WorkStationSerial from it, and afterCanceled reads LanguageID from it to restore the
        /// culture.
        /// </summary>
        private UserData m_Oridata;
        #endregion

        #region Controls

        private SelsaRo.U8.Framework.LoginControlLib.ComboBoxControls.ImageCombo cboCultures;
        private System.Windows.Forms.ImageList img;
		/// <summary>
		/// Starts as data.LanguageID and is replaced by the entry of alCulture that the user picks.
		/// The worker thread passes it explicitly to resource lookups.
		/// </summary>
		protected string m_Culture;
		public string CultureID
		{
			get
			{
				return this.m_Culture;
			}
		}

        
		/// <summary>
		/// Set from data.operDate at construction and overwritten from the date picker's text only
		/// on a successful submit.
		/// </summary>
		protected string m_dDate;
		
		//获取服务器时间
		public string curDate
		{
			get
			{
				return this.m_dDate;
			}
		}
        
        private System.Windows.Forms.CheckBox chkChangePwd;
		/// <summary>
		/// Reset to false at the start of every submit; set to true only when the password dialog
		/// returns OK.
		/// </summary>
		protected bool m_ChangePwd;
		
		//是否修改了口令
		public bool ChangePwd
		{
			get
			{
				return this.m_ChangePwd;
			}
		}

		
		/// <summary>
		/// Set only when the password dialog returns OK, at the same moment ChangePwd becomes true.
		/// </summary>
		protected string m_NewPassword;
		
		//获取修改口令的新口令
		public string NewPassword
		{
			get
			{
				return this.m_NewPassword;
			}
		}
        //登录用户
        public string User
        {
            get
            {
                // Trimmed, unlike Pwd, so " admin " is returned as "admin".
                return this.txtUser.Text.Trim();
            }
        }

        //登录密码
        public string Pwd
        {
            get
            {
                // Returned untrimmed, so leading and trailing spaces count as part of the
                // password.
                return this.txtPWD.Text;
            }
        }
        private SelsaRo.U8.Framework.DateTimePicker.DateTimePicker dTPDate;


        #endregion

        #region Constructors
        /// <summary>
        /// Culture names in install order. Index i is at once the image index in img and the item
        /// index in cboCultures, which is how cboCultures_SelectedIndexChanged maps a selection
        /// back to a name.
        /// </summary>
        private System.Collections.Generic.List<string> alCulture = null;

		/// <summary>
		/// The culture is set before InitializeComponent so the designer's resources load in the
		/// incoming language. Both delegates are also bound before any data-source fetch can start.
		/// CultureInfo(name, false) ignores the user's regional overrides.
		/// </summary>
		public FrmLogin(SelsaRo.U8.Framework.LoginContext.UserData data)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(data.LanguageID, false);
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(data.LanguageID, false);
            this.RefreshDataSourceDone = new RefreshDataSourceHandler(this.fillDataSource);
			this.RefreshDataSourceComplete = new System.EventHandler(this.OnRefreshDataSourceComplete);
			//
			// Required for Windows Form Designer support
			//
            LogService.WriteInfo("begin InitializeComponent");
            InitializeComponent();
            LogService.WriteInfo("end InitializeComponent");

            m_U8Sys = new U8SystemInfo();
            // Clears the remembered login fields on the caller's own UserData object, so the
            // caller sees the cleared values too.
            if (!m_U8Sys.IsShowLastLoginInfo())
            {
                data.AppServer = string.Empty;
                data.DataSource = string.Empty;
                data.AccName = string.Empty;
                data.UserId = string.Empty;
                data.IndustryType = string.Empty;
            }
            // Forces today's date in "yyyy-MM-dd" form when the last date is not to be shown, and
            // also when it is shown but empty. For example, an empty operDate on 5 March becomes
            // "<year>-03-05".
            if (!m_U8Sys.IsShowLastOperDate())
            {
                data.operDate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            else
            {
                if (data.operDate == null || data.operDate.Length == 0)
                {
                    data.operDate = DateTime.Now.ToString("yyyy-MM-dd");
                }
            }
            
            m_Oridata = data;

            // Any exception from InternalConstruct or SetFormControl is swallowed, so the banner
            // and help file are still loaded below.
            try
            {                
                LogService.WriteInfo("begin InternalConstruct");
                InternalConstruct(data);
                LogService.WriteInfo("end InternalConstruct");
                SetFormControl(m_Oridata.UserId);
                LogService.WriteInfo("end SetFormControl");
            }
            catch
            { 
            
            }
            LoadFormControl(data);
            LogService.WriteInfo("end SetFormControl");
		}
        /// <summary>
        /// Resets the password-change state and fills the controls from the data. The steps run in
        /// order: cultures, password mask, date, app server, user, then data source.
        /// </summary>
        protected void InternalConstruct(UserData data)
        {
            this.m_ChangePwd = false;
            this.m_NewPassword = string.Empty;
			

            m_Culture = data.LanguageID;
            // Selecting a culture inside InitCultures fires cboCultures_SelectedIndexChanged.
            // m_Culture must already hold LanguageID, and the thread culture already matches it,
            // so that handler normally returns before refreshing the UI.
            this.InitCultures();

            this.txtPWD.PasswordChar = '●';
			this.m_dDate = data.operDate;

			this.dTPDate.Text = this.m_dDate;
            this.cboDomains.Text = data.AppServer;
            
            if (data.UserId != null)
            {
                txtUser.Text = data.UserId;
            }
            else
            {
                txtUser.Text = string.Empty;
            }

            // Tag records which user id the current data-source list belongs to. txtUser_Validated
            // and cboDataSource_DropDown compare against it to notice a changed user.
            this.txtUser.Tag = this.txtUser.Text;
            // A remembered data source is shown as a single-entry list built locally, without a
            // server round trip. The full list is fetched on the first drop-down.
            if (data.DataSource != null)
            {
                this.m_dataSource = data.DataSource;
                this.InitDataSource(data);
            }
            else
                this.m_dataSource = string.Empty;
            
            lblIndustry.Text = data.IndustryType;
            this.cboDomains.Focus();
        }
        
        /// <summary>
        /// Does nothing unless m_U8Sys.NeedEnumAppServer is set. On failure it shows the message
        /// and rethrows as ApplicationException, which cboDomains_DropDown catches. The items are
        /// cleared only after a successful enumeration, and they come from the SortedList's values,
        /// so they are ordered by its keys.
        /// </summary>
        private void InitAppserver()
        {
            if (m_U8Sys.NeedEnumAppServer == false)
                return;
            SortedList hashSite = null;
            try
            {
                hashSite = EnumServers.GetAppServers();
            }
            catch (Exception e)
            {
                CustomMsgBox.ShowMsg(e.Message);
                throw new ApplicationException(e.Message);
            }

            this.cboDomains.Items.Clear();
            if (hashSite != null)
            {
                foreach (string str in hashSite.Values)
                {
                    this.cboDomains.Items.Add(str);                
                }
            }
        }

        #endregion

        #region Methods

        //释放所占资源
        protected override void Dispose(bool disposing)
        {
            // Only managed components are disposed, and only when called from Dispose() rather
            // than a finalizer.
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLogin));
            this.pic = new System.Windows.Forms.PictureBox();
            this.lblDate = new System.Windows.Forms.Label();
            this.lblDataSource = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblIndustry = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPWD = new System.Windows.Forms.TextBox();
            this.cmdSubmit = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cboDataSource = new System.Windows.Forms.ComboBox();
            this.cboDomains = new System.Windows.Forms.ComboBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.btnHelp = new System.Windows.Forms.Button();
            this.chkChangePwd = new System.Windows.Forms.CheckBox();
            this.dTPDate = new SelsaRo.U8.Framework.DateTimePicker.DateTimePicker();
            this.img = new System.Windows.Forms.ImageList(this.components);
            this.helpP = new System.Windows.Forms.HelpProvider();
            this.graWaitingBar = new SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar();
            this.cboCultures = new SelsaRo.U8.Framework.LoginControlLib.ComboBoxControls.ImageCombo(this.components);
            this.tTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.pic.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // pic
            // 
            this.pic.BackColor = System.Drawing.Color.White;
            this.pic.Controls.Add(this.lblDate);
            this.pic.Controls.Add(this.lblDataSource);
            this.pic.Controls.Add(this.label5);
            this.pic.Controls.Add(this.label4);
            this.pic.Controls.Add(this.label2);
            this.pic.Controls.Add(this.label1);
            this.pic.Controls.Add(this.lblIndustry);
            resources.ApplyResources(this.pic, "pic");
            this.pic.Name = "pic";
            this.helpP.SetShowHelp(this.pic, ((bool)(resources.GetObject("pic.ShowHelp"))));
            this.pic.TabStop = false;
            // 
            // lblDate
            // 
            this.lblDate.BackColor = System.Drawing.Color.Transparent;
            this.lblDate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.lblDate, "lblDate");
            this.lblDate.Name = "lblDate";
            this.helpP.SetShowHelp(this.lblDate, ((bool)(resources.GetObject("lblDate.ShowHelp"))));
            // 
            // lblDataSource
            // 
            this.lblDataSource.BackColor = System.Drawing.Color.Transparent;
            this.lblDataSource.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.lblDataSource, "lblDataSource");
            this.lblDataSource.Name = "lblDataSource";
            this.helpP.SetShowHelp(this.lblDataSource, ((bool)(resources.GetObject("lblDataSource.ShowHelp"))));
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.helpP.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.helpP.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpP.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpP.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // lblIndustry
            // 
            resources.ApplyResources(this.lblIndustry, "lblIndustry");
            this.lblIndustry.BackColor = System.Drawing.Color.Transparent;
            this.lblIndustry.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblIndustry.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblIndustry.Name = "lblIndustry";
            this.helpP.SetShowHelp(this.lblIndustry, ((bool)(resources.GetObject("lblIndustry.ShowHelp"))));
            // 
            // txtUser
            // 
            resources.ApplyResources(this.txtUser, "txtUser");
            this.txtUser.Name = "txtUser";
            this.helpP.SetShowHelp(this.txtUser, ((bool)(resources.GetObject("txtUser.ShowHelp"))));
            this.txtUser.Validated += new System.EventHandler(this.txtUser_Validated);
            this.txtUser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtUser_KeyPress);
            this.txtUser.Validating += new System.ComponentModel.CancelEventHandler(this.txtUser_Validating);
            // 
            // txtPWD
            // 
            resources.ApplyResources(this.txtPWD, "txtPWD");
            this.txtPWD.Name = "txtPWD";
            this.helpP.SetShowHelp(this.txtPWD, ((bool)(resources.GetObject("txtPWD.ShowHelp"))));
            this.txtPWD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPWD_KeyPress);
            this.txtPWD.Validating += new System.ComponentModel.CancelEventHandler(this.txtPWD_Validating);
            // 
            // cmdSubmit
            // 
            resources.ApplyResources(this.cmdSubmit, "cmdSubmit");
            this.cmdSubmit.Name = "cmdSubmit";
            this.helpP.SetShowHelp(this.cmdSubmit, ((bool)(resources.GetObject("cmdSubmit.ShowHelp"))));
            this.cmdSubmit.Click += new System.EventHandler(this.cmdSubmit_Click);
            // 
            // cmdCancel
            // 
            resources.ApplyResources(this.cmdCancel, "cmdCancel");
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Name = "cmdCancel";
            this.helpP.SetShowHelp(this.cmdCancel, ((bool)(resources.GetObject("cmdCancel.ShowHelp"))));
            this.cmdCancel.Tag = "";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cboDataSource
            // 
            this.cboDataSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cboDataSource, "cboDataSource");
            this.cboDataSource.Name = "cboDataSource";
            this.helpP.SetShowHelp(this.cboDataSource, ((bool)(resources.GetObject("cboDataSource.ShowHelp"))));
            this.cboDataSource.EnabledChanged += new System.EventHandler(this.cboDataSource_EnabledChanged);
            this.cboDataSource.SelectionChangeCommitted += new System.EventHandler(this.cboDataSource_SelectionChangeCommitted);
            this.cboDataSource.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboDataSource_KeyPress);
            this.cboDataSource.SelectedValueChanged += new System.EventHandler(this.cboDataSource_SelectedValueChanged);
            this.cboDataSource.DropDown += new System.EventHandler(this.cboDataSource_DropDown);
            // 
            // cboDomains
            // 
            resources.ApplyResources(this.cboDomains, "cboDomains");
            this.cboDomains.Name = "cboDomains";
            this.helpP.SetShowHelp(this.cboDomains, ((bool)(resources.GetObject("cboDomains.ShowHelp"))));
            this.cboDomains.Validating += new System.ComponentModel.CancelEventHandler(this.cboDomains_Validating);
            this.cboDomains.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboDomains_KeyPress);
            this.cboDomains.Validated += new System.EventHandler(this.cboDomains_Validated);
            this.cboDomains.DropDown += new System.EventHandler(this.cboDomains_DropDown);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.helpP.SetHelpKeyword(this.btnHelp, resources.GetString("btnHelp.HelpKeyword"));
            this.btnHelp.Name = "btnHelp";
            this.helpP.SetShowHelp(this.btnHelp, ((bool)(resources.GetObject("btnHelp.ShowHelp"))));
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // chkChangePwd
            // 
            this.chkChangePwd.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.chkChangePwd, "chkChangePwd");
            this.chkChangePwd.Name = "chkChangePwd";
            this.helpP.SetShowHelp(this.chkChangePwd, ((bool)(resources.GetObject("chkChangePwd.ShowHelp"))));
            this.chkChangePwd.UseVisualStyleBackColor = false;
            // 
            // dTPDate
            // 
            this.dTPDate.BackColor = System.Drawing.Color.White;
            this.dTPDate.CalendarFont = null;
            this.dTPDate.CalendarForeColor = System.Drawing.SystemColors.ControlText;
            this.dTPDate.CalendarMonthBackground = System.Drawing.SystemColors.Window;
            this.dTPDate.CalendarTitleBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(177)))), ((int)(((byte)(177)))));
            this.dTPDate.CalendarTitleForeColor = System.Drawing.SystemColors.InfoText;
            this.dTPDate.CalendarTrailingForeColor = System.Drawing.SystemColors.GrayText;
            this.dTPDate.CustomFormat = "yyyy-MM-dd";
            resources.ApplyResources(this.dTPDate, "dTPDate");
            this.dTPDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dTPDate.Name = "dTPDate";
            this.dTPDate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dTPDate_KeyPress);
            this.helpP.SetShowHelp(this.dTPDate, ((bool)(resources.GetObject("dTPDate.ShowHelp"))));
            // 
            // img
            // 
            this.img.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            resources.ApplyResources(this.img, "img");
            this.img.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // helpP
            // 
            resources.ApplyResources(this.helpP, "helpP");
            // 
            // graWaitingBar
            // 
            this.graWaitingBar.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.graWaitingBar, "graWaitingBar");
            this.graWaitingBar.GradientColor1 = System.Drawing.Color.White;
            this.graWaitingBar.GradientColor2 = System.Drawing.Color.Crimson;
            this.graWaitingBar.Interval = 10;
            this.graWaitingBar.Name = "graWaitingBar";
            this.graWaitingBar.ScrollWAY = SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar.SCROLLGRADIENTALIGN.RightToLeft;
            this.helpP.SetShowHelp(this.graWaitingBar, ((bool)(resources.GetObject("graWaitingBar.ShowHelp"))));
            this.graWaitingBar.Speed = 5;
            // 
            // cboCultures
            // 
            this.cboCultures.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cboCultures.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cboCultures, "cboCultures");
            this.cboCultures.ImageList = this.img;
            this.cboCultures.Name = "cboCultures";
            this.helpP.SetShowHelp(this.cboCultures, ((bool)(resources.GetObject("cboCultures.ShowHelp"))));
            this.cboCultures.SelectedIndexChanged += new System.EventHandler(this.cboCultures_SelectedIndexChanged);
            this.cboCultures.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboCultures_KeyPress);
            // 
            // tTip
            // 
            this.tTip.AutoPopDelay = 3000;
            this.tTip.InitialDelay = 500;
            this.tTip.ReshowDelay = 500;
            // 
            // FrmLogin
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.graWaitingBar);
            this.Controls.Add(this.dTPDate);
            this.Controls.Add(this.chkChangePwd);
            this.Controls.Add(this.cboCultures);
            this.Controls.Add(this.txtPWD);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.cboDomains);
            this.Controls.Add(this.cboDataSource);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdSubmit);
            this.Controls.Add(this.pic);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpP.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpP.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmLogin";
            this.helpP.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.FrmLogin_Load);
            this.Activated += new System.EventHandler(this.FrmLogin_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmLogin_FormClosed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmLogin_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.pic.ResumeLayout(false);
            this.pic.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region "Events"
        /// <summary>
        /// Checks run in a fixed order, and the first failure shows a message, focuses the field
        /// and returns with the dialog still open. The order is patch sync (client installs only),
        /// app server, user, the reserved name, data source, then the password policy. Only when
        /// all pass does DialogResult become OK.
        /// </summary>
        private void cmdSubmit_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (m_U8Sys.IsInstalledServer() == false)
                {
                    UFIDA.U8.Spus.SpInfo.ClientSpCollector cSpC = new UFIDA.U8.Spus.SpInfo.ClientSpCollector();
                    if (cSpC.IsSynchronous() == false)
                    {
                        CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.PatchAsynchronism"));
                        return;
                    }
                }

                if (this.cboDomains.Text.Length == 0)
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullAppServerName"));
                    this.cboDomains.Focus();
                    return;
                }
                if (this.txtUser.Text.Length == 0)
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullUser"));
                    this.txtUser.Focus();
                    return;
                }
                // Compared after trimming and upper-casing, so " asUser " is rejected too.
                if (this.txtUser.Text.Trim().ToUpper() == "ASUSER")
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.UserInvalidate2"));
                    this.txtUser.Focus();
                    return;
                }

                m_domain = this.cboDomains.Text;
                // The combo is disabled while a fetch is running, so a submit during a fetch is
                // refused here.
                if (this.cboDataSource.Text.Length == 0 || this.cboDataSource.Enabled == false)
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullDataSource"));
                    this.cboDataSource.Focus();
                    return;
                }

                // Looks up FirstLogin for the selected PhysicsName in the bound list. The
                // remembered single entry built by InitDataSource always reports false.
                bool isFirstLogin = GetIsFirstLogin(m_dataSource, (System.Collections.Generic.List<object>)cboDataSource.DataSource);
                
                bool IsModPwdFirstLogin = false;
                this.m_ChangePwd = false;
                // The password dialog is offered when the box is ticked or on first login;
                // CallModifyPassword still consults the policy before showing it.
                if (this.chkChangePwd.Checked || isFirstLogin)
                {
                    this.CallModifyPassword(ref IsModPwdFirstLogin);

                }

              


                // Blocks login only when it is a first login, the policy requires a change, and no
                // change was completed. For example, a first login with ModPwdFirstLogin true and
                // the password dialog cancelled shows the message and keeps the form open.
                if (isFirstLogin && IsModPwdFirstLogin != false && !this.m_ChangePwd)
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.ModPwdFirstLogin"));
                    return;
                }              
                
                // The operating date is read from the picker only at this point, so a cancelled
                // dialog leaves m_dDate at its initial value.
                this.m_dDate = this.dTPDate.Text;

                // Setting DialogResult closes the modal form; FormClosed then calls afterCanceled,
                // which keeps the new culture because the result is OK.
                this.DialogResult = DialogResult.OK;
            }
            catch(Exception ex)
            {
                // Any failure during submit is shown and logged, and the dialog stays open.
                CustomMsgBox.ShowMsg(ex.Message);
                LogService.WriteError(ex.Message + "\n" + ex.StackTrace + "\n");
            }
        }

        /// <summary>
        /// Performs the same patch-synchronisation check that cmdSubmit_Click makes inline.
        /// </summary>
        private bool ValidatePatchSynchronous()
        {
            UFIDA.U8.Spus.SpInfo.ClientSpCollector cSpC = new UFIDA.U8.Spus.SpInfo.ClientSpCollector();
            return cSpC.IsSynchronous();
        }
        /// <summary>
        /// Fetches the security policy for the current data source and language into paras.Para3
        /// and reports its ModPwdFirstLogin through the ref argument. If the policy refuses
        /// changes, only a message is shown and m_ChangePwd stays false. When the box is unticked
        /// and the policy does not require a change, no dialog opens even on a first login.
        /// </summary>
        private void CallModifyPassword(ref bool ModPwdFirstLogin)
        {
            UserData userData = new UserData();
            userData.DataSource = m_dataSource;
            userData.LanguageID = this.CultureID;
            CommonParameters paras = new CommonParameters();
            CommonFunction.CallCreditIdentity().BFDispatch("GetSecurityPolicy", userData, ref paras);

            ModPwdFirstLogin = ((SecurityPolicyHead)paras.Para3).ModPwdFirstLogin;
            if (this.chkChangePwd.Checked || ModPwdFirstLogin)
            {
                if (((SecurityPolicyHead)paras.Para3).RefusedModify)
                {
                    CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.ErrorPasswordRefusedModify"));
                }
                else
                {
                    FrmPassword dlg = new FrmPassword(paras.Para3);
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        this.m_ChangePwd = true;
                        this.m_NewPassword = dlg.getPass();
                    }
                    dlg.Dispose();
                }
            }
        }
        
        private void btnPwd_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Never sets e.Cancel, so focus may leave an empty user box; only the error icon is shown.
        /// </summary>
        private void txtUser_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtUser.Text.Trim().Length == 0)
            {
                this.errorProvider.SetError(txtUser, CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullUser2"));
            }
            else
                this.errorProvider.SetError(txtUser, "");
        }
        /// <summary>
        /// Keeps focus in an empty app server box, except when Cancel is the active control or Alt
        /// is held. This lets the user still cancel or use Alt shortcuts.
        /// </summary>
        private void cboDomains_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (cboDomains.Text.Trim().Length == 0 && this.ActiveControl != this.cmdCancel && Control.ModifierKeys != Keys.Alt)
            {
                e.Cancel = true;
                this.errorProvider.SetError(cboDomains, CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullAppServerName"));
            }
        }
        /// <summary>
        /// Two checks in turn: the text must parse in the current culture, then the year must be at
        /// least 1900. For example, "1899-12-31" parses but fails with InvalidateDate2.
        /// </summary>
        private bool CheckDate(string dDate, out string errMsg)
        {
            if (IsDate(dDate) == false)
            {
                errMsg = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.InvalidateDate");
                return false;
            }

            if (DateTime.Parse(dDate).Year < 1900)
            {
                errMsg = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.InvalidateDate2");
                return false;
            }
            errMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// Any parse exception counts as "not a date".
        /// </summary>
        private bool IsDate(string dDate)
        {
            try
            {
                DateTime.Parse(dDate);
                return true;
            }
            catch
            {
                return false;
            }
        }       

        /// <summary>
        /// Clears the list and returns if the app server or user is missing. Otherwise it packs the
        /// admin flag into paras.Para2 and the plain password into args.SrcValue, then starts the
        /// background fetch. The catch here covers only this setup, not the fetch itself.
        /// </summary>
        private void RefreshDataSource(string UserId)
        {
            if (!ValidateInput())
            {
                this.cboDataSource.DataSource = null;
                return;
            }

            bool isNotAdmin = !U8SystemInfo.IsAdmin_AA(UserId.Trim());

           try
            {
                CommonParameters paras = new CommonParameters();
                CryptographEventArgs args = new CryptographEventArgs();
                paras.Para2 = isNotAdmin;
                UserData userData = new UserData();
                userData.UserId = UserId;
                args.SrcValue = txtPWD.Text;
                userData.LanguageID = this.CultureID;

                 this.BeginRefreshDataSource(args, userData, paras);

            }
            catch (System.Exception ex)
            {
                object[] objs = new object[1];
                objs[0] = ex.Message;
                CustomMsgBox.ShowMsg(CommonFunction.CallU8ResService().GetResFormatString("U8.AA.LoginBO.UnknownDataSource", objs));
                LogService.WriteError("读取数据源出现未知错误：〖" + ex.GetType().ToString() + "〗\n" + ex.Message + "\n" + ex.StackTrace + "\n");
            }
        }
        /// <summary>
        /// Reports only the first missing field, checking the app server before the user, and
        /// focuses that field.
        /// </summary>
        private bool ValidateInput()
        {
            if (cboDomains.Text.Length == 0)
            {
                this.errorProvider.SetError(cboDomains, CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullAppServerName"));
                cboDomains.Focus();
                return false;
            }
            else if (txtUser.Text == null || txtUser.Text.Length == 0)
            {
                this.errorProvider.SetError(txtUser, CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullUser2"));
                txtUser.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The app server is compared case-insensitively with the one stored in
        /// Cryptography.LoginInfo, so "SRV" and "srv" count as the same. On a real change the
        /// credential cache, list and selection are cleared so the next drop-down fetches from the
        /// new server.
        /// </summary>
        private void cboDomains_Validated(object sender, System.EventArgs e)
        {
            this.errorProvider.SetError(cboDomains, "");            
            if (string.Compare(Cryptography.LoginInfo.AppServer, cboDomains.Text, true) != 0 )
            {
                Cryptography.LoginInfo.AppServer = cboDomains.Text;
                CommonFunction.ClearCreditIdentity (); //取数据源之前清空
                this.cboDataSource.DataSource = null;
                m_dataSource = "";
            }
            
            this.OnAfterAppServerDone();
        }

        
		/// <summary>
		/// For a known user, administrators get no operating-date controls. For an empty user id,
		/// the data-source list is cleared instead.
		/// </summary>
		private void SetFormControl(string UserId)
		{
            if (UserId != null && UserId.Length != 0)
            {
                bool isAdmin = U8SystemInfo.IsAdmin_AA(UserId);
                this.dTPDate.Visible = !isAdmin;
                this.lblDate.Visible = !isAdmin;
            }
            else
            {
                this.cboDataSource.DataSource = null;
            }
		}

		/// <summary>
		/// A user id different from the one the list was fetched for makes that list stale, so it
		/// is dropped.
		/// </summary>
		private void txtUser_Validated(object sender, System.EventArgs e)
		{
			SetFormControl (this.txtUser.Text);
			if( this.txtUser.Tag.ToString () != this.txtUser.Text)
				this.cboDataSource.DataSource = null;
		}

		/// <summary>
		/// Enter moves focus to the next control by sending TAB, as in SendTabKey.
		/// </summary>
		private void txtUser_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{	
				SendKeys.Send("{TAB}");
			}
		}

		private void cboDomains_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			SendTabKey (e);
		}
        private void SendTabKey(KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                SendKeys.Send("{TAB}");
            }
        }
		/// <summary>
		/// Enter both moves on and, when no list is loaded yet, starts a fetch with the typed user
		/// and password.
		/// </summary>
		private void txtPWD_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			SendTabKey(e);

            if (e.KeyChar == '\r')
            {
                if (cboDataSource.Items.Count <= 0)

                    RefreshDataSource(this.txtUser.Text);
            }

		}

		private void cboDataSource_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			SendTabKey(e);
		}

		/// <summary>
		/// Sends F1 so the HelpProvider opens help for the focused control.
		/// </summary>
		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			SendKeys.Send("{F1}");
		}

		#endregion
		#region "Functions"
        private SelsaRo.U8.Framework.LoginControlLib.ProcessControls.GradientWaitingBar graWaitingBar;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label lblIndustry;


		/// <summary>
		/// Builds the banner resource name from the language. For example, "en-US" gives
		/// "Authentication.Resources.Login0en-US.png", and help points to "&lt;install
		/// path&gt;\Help\PB_Sys_en-US.chm". A missing resource makes Image.FromStream throw; the
		/// empty catch then skips the help path too.
		/// </summary>
		private void LoadFormControl(SelsaRo.U8.Framework.LoginContext.UserData data)
		{
			try
			{
				string resource = "Authentication.Resources.Login0";
				resource = resource + data.LanguageID + ".png";
				System.IO.Stream stmImg = this.GetType().Assembly.GetManifestResourceStream(resource);
                pic.Image = Image.FromStream(stmImg);
				stmImg.Close();
				stmImg = null;
                
                helpP.HelpNamespace = this.m_U8Sys.CurrentInsPath() + "\\Help\\PB_Sys_" + data.LanguageID + ".chm";
            }
			catch{}
		}

        #region U8多语
        /// <summary>
        /// Created in the constructor before InternalConstruct runs; InitAppserver and submit
        /// depend on it.
        /// </summary>
        private selsaro.VariousTech.securityAndCreditIdentity.U8SystemInfo m_U8Sys;

        #endregion
        /// <summary>
        /// These three fields hand the fetch inputs from BeginRefreshDataSource to the worker
        /// thread. They are replaced on each new fetch.
        /// </summary>
        private selsaro.VariousTech.securityAndCreditIdentity.CommonParameters m_RefreshDSparas;
        private selsaro.VariousTech.securityAndCreditIdentity.CryptographEventArgs m_RefreshDScryArgs;
        private SelsaRo.U8.Framework.LoginContext.UserData m_RefreshDSUserInfo;
        private Thread refreshDataSourceThread;
        /// <summary>
        /// Shared by both threads. It is set to true on the UI thread when a fetch starts and set
        /// to false by the worker's finally block or by StopRefreshDataSource.
        /// </summary>
        private bool refreshingDataSource = false;

        /// <summary>
        /// Bound to OnRefreshDataSourceComplete and posted by the worker after the fill request, so
        /// the combo is re-enabled after it is refilled.
        /// </summary>
        private EventHandler RefreshDataSourceComplete;
		//初始化所支持的语言种类
        private void InitCultures()
        {
            // Runs once, from InternalConstruct. Each installed culture adds one flag image to img
            // and one combo item pointing to that same image index, so the indexes line up because
            // img starts empty.
            this.cboCultures.Items.Clear();
            alCulture = U8CultureInfoX.GetInstalledUICulture();

            int i = 0;
            foreach (string culture in alCulture)
            {
                string fileName ="Authentication.Resources.Culture"+culture + ".gif";
                System.IO.Stream stmImg = this.GetType().Assembly.GetManifestResourceStream(fileName);
                img.Images.Add(Image.FromStream(stmImg));
                stmImg.Close();
                stmImg = null;
                this.cboCultures.Items.Add(new SelsaRo.U8.Framework.LoginControlLib.ComboBoxControls.ImageComboItem("", i));
                i++;
            }


            // With no remembered language, the culture from CommonFunction.GetCultureInfo is
            // selected instead.
            if (this.cboCultures.Items.Count > 0)
            {
                if (this.m_Culture == null || this.m_Culture.Length == 0)
                {
					this.cboCultures.SelectedIndex = this.alCulture.IndexOf(CommonFunction.GetCultureInfo());
                }
                else
                {
                    this.cboCultures.SelectedIndex = this.alCulture.IndexOf(m_Culture);
                }
            }
        }

        private void FrmLogin_Load(object sender, System.EventArgs e)
        {
         
        }

        /// <summary>
        /// Records the chosen name and resets CommonAPI.u8ResService even when the culture is
        /// unchanged. Only a real change swaps the thread cultures and reloads the texts.
        /// </summary>
        private void cboCultures_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.m_Culture = this.alCulture [this.cboCultures.SelectedIndex];
            CommonAPI.u8ResService = null;
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == this.m_Culture)
                return;

            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(m_Culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(m_Culture, false);

            RefreshUI();
            


        }

        /// <summary>
        /// A ResourceManager reads with the UI culture just set, so these texts switch language.
        /// Controls not listed here keep their earlier text. The banner and help path are then
        /// reloaded for the new language.
        /// </summary>
        private void RefreshUI()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmLogin));
            lblDate.Text = resources.GetString("lblDate.Text");
            lblDataSource.Text = resources.GetString("lblDataSource.Text");
            label5.Text = resources.GetString("label5.Text");
            label4.Text = resources.GetString("label4.Text");
            label2.Text = resources.GetString("label2.Text");
            label1.Text = resources.GetString("label1.Text");
            cmdSubmit.Text = resources.GetString("cmdSubmit.Text");
            cmdCancel.Text = resources.GetString("cmdCancel.Text");
            btnHelp.Text = resources.GetString("btnHelp.Text");
            chkChangePwd.Text = resources.GetString("chkChangePwd.Text");
            this.Text = resources.GetString("$this.Text");
            resources = null;

            UserData userData = new UserData();
            userData.LanguageID = m_Culture;
            LoadFormControl(userData);
        }
		private void dTPDate_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			this.SendTabKey (e);
		}

		/// <summary>
		/// App servers are enumerated only while the list is empty, so a successful enumeration
		/// happens once.
		/// </summary>
		private void cboDomains_DropDown(object sender, System.EventArgs e)
		{
			if( this.cboDomains.Items.Count <= 0) 
			{
				try
				{
					this.InitAppserver();
				}
				catch (ApplicationException)
				{
					// InitAppserver has shown the failure; the next drop-down tries again.
				}
			}
		}

		/// <summary>
		/// A refetch is triggered by any of these: the password box lost focus since the last
		/// drop-down, the list is empty, the user id differs from Tag, or no fetch has been started
		/// yet. RefreshDataSource ignores the request while a fetch is still running.
		/// </summary>
		private void cboDataSource_DropDown(object sender, System.EventArgs e)
		{
            if (this.txtPWD.Modified || this.cboDataSource.Items.Count <= 0 || this.txtUser.Tag.ToString () != this.txtUser.Text ||
                refreshDataSourceThread == null)
            {
                this.txtUser.Tag = this.txtUser.Text;
                RefreshDataSource(this.txtUser.Text);
            }
            this.txtPWD.Modified = false;
		}

		private void cboDataSource_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
        }

        /// <summary>
        /// The tooltip repeats the selected display text, which may be wider than the combo; with
        /// no bound selection it is cleared.
        /// </summary>
        private void cboDataSource_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cboDataSource.DataSource != null && cboDataSource.SelectedValue != null && cboDataSource.Items.Count > 0)
                tTip.SetToolTip(cboDataSource, cboDataSource.Text);
            else
                tTip.SetToolTip(cboDataSource, String.Empty);
        }

        /// <summary>
        /// Linear search by PhysicsName that returns the first match's LogicalName, or an empty
        /// string when nothing matches.
        /// </summary>
        private string GetDataSourceName(string dataSourceCode, List<object> aldataSource)
        {
            IEnumerator ie = aldataSource.GetEnumerator();
            string result = String.Empty;
            while (ie.MoveNext())
            {
                if (((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).PhysicsName == dataSourceCode)
                {
                    result = ((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).LogicalName;
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Returns false when no entry matches the code.
        /// </summary>
        private bool GetIsFirstLogin(string dataSourceCode, List<object> aldataSource)
        {
            IEnumerator ie = aldataSource.GetEnumerator();
            bool result = false;
            while (ie.MoveNext())
            {
                if (((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).PhysicsName == dataSourceCode)
                {
                    result = ((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).UserInfoEx.FirstLogin;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Any exception while scanning, for example an entry without UserInfoEx, yields an empty
        /// string rather than an error.
        /// </summary>
        private string GetIndustryType(string dataSourceCode, List<object> aldataSource)
        {
            IEnumerator ie = aldataSource.GetEnumerator();
            string result = String.Empty;
            try
            {
                while (ie.MoveNext())
                {
                    if (((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).PhysicsName == dataSourceCode)
                    {
                        result = ((selsaro.VariousTech.securityAndCreditIdentity.DataSourceContext)ie.Current).UserInfoEx.IndustryType;
                        break;
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// SelectionChangeCommitted fires only for user choices, not for the programmatic selection
        /// in fillDataSource, which therefore sets m_dataSource itself.
        /// </summary>
        private void cboDataSource_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (cboDataSource.DataSource != null && cboDataSource.SelectedValue != null && cboDataSource.Items.Count > 0)
            {
                this.m_dataSource = cboDataSource.SelectedValue.ToString();
                this.lblIndustry.Text = GetIndustryType(this.m_dataSource, (System.Collections.Generic.List<object>)cboDataSource.DataSource);
            }

        }

        private void FrmLogin_Activated(object sender, EventArgs e)
        {
            LogService.WriteInfo("end FrmLogin_Activated");
        }

        private void dTPDate_ValueChanged(object sender, EventArgs e)
        {

        }

        private void cboCultures_KeyPress(object sender, KeyPressEventArgs e)
        {
            SendTabKey(e);
        }
        #region 处理Encrypt事情，相当于分支
        /// <summary>
        /// Called on the worker thread, so subscribers run off the UI thread.
        /// </summary>
        private void OnEncryptStringDone(CryptographEventArgs e)
        {
            if (this.EncryptStringDone != null)
                this.EncryptStringDone(this, e);

        }
        #endregion

        #region 扩展处理AfterAppServer，相当于分支
        private void OnAfterAppServerDone()
        {
            if (this.AfterAppServerDone != null)
                this.AfterAppServerDone();
        }
        #endregion
        /// <summary>
        /// Marks the password as modified whenever focus leaves it, even unchanged, which forces a
        /// refetch on the next data-source drop-down.
        /// </summary>
        private void txtPWD_Validating(object sender, CancelEventArgs e)
        {
            this.txtPWD.Modified = true;

        }

		/// <summary>
		/// Runs on every close. It stops a running fetch, and unless the result was OK it puts back
		/// the language the dialog was opened with.
		/// </summary>
		private void afterCanceled()
		{
			this.StopRefreshDataSource();
			if(this.DialogResult != DialogResult.OK)
			{
				if(m_Oridata.LanguageID != null && m_Oridata.LanguageID.Length != 0)
				{
					System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(this.m_Oridata.LanguageID);
					System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(m_Oridata.LanguageID, false);
				}
			}
		}
		private void FrmLogin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

        #region RefreshDataSource
		/// <summary>
		/// Runs on the worker thread started by BeginRefreshDataSource. The finally block runs on
		/// every path, including the catches that return. So unless the dialog was cancelled, the
		/// combo is always refilled (with null after an error, which clears it) and re-enabled,
		/// unless a newer fetch is running by then; that one re-enables it when it ends.
		/// </summary>
		private void ThreadProcedureRefreshDS()
		{
			List<object> alDataSource = null;
            try
            {
                // The subscriber must have filled DesValue by the time this returns, because it is
                // copied as the password on the next line.
                OnEncryptStringDone(this.m_RefreshDScryArgs);
                this.m_RefreshDSUserInfo.Password = this.m_RefreshDScryArgs.DesValue;
                this.m_RefreshDSUserInfo.uuid = this.m_RefreshDScryArgs.uuid;
                this.m_RefreshDSUserInfo.WorkStationSerial = m_Oridata.WorkStationSerial;
				// Para2 still carries the not-admin flag set in RefreshDataSource; the server's
				// list comes back in Para3.
				CommonFunction.CallCreditIdentity().BFDispatch("GetDataSource", this.m_RefreshDSUserInfo, ref this.m_RefreshDSparas);

				alDataSource = (List<object>)m_RefreshDSparas.Para3;

			}
			catch (System.Net.WebException ex)
			{
				// Messages on this thread pass m_Culture explicitly rather than relying on the
				// worker thread's own culture.
				CustomMsgBox.ShowMsg(selsaro.VariousTech.securityAndCreditIdentity.U8ResService.GetResString("U8.AA.LoginBO.ExceptionIIS", m_Culture), m_Culture);
				LogService.WriteError("读取数据源出现未知错误：〖" + ex.GetType().ToString() + "〗\n" + ex.Message + "\n" + ex.StackTrace + "\n");
				return;
			}
			catch(System.Runtime.Remoting.RemotingException ex)
			{
				CustomMsgBox.ShowMsg(selsaro.VariousTech.securityAndCreditIdentity.U8ResService.GetResString("U8.AA.LoginBO.ExceptionRemoting", m_Culture), m_Culture);
				LogService.WriteError("读取数据源出现未知错误：〖" + ex.GetType().ToString() + "〗\n" + ex.Message + "\n" + ex.StackTrace + "\n");
				return;
			}
			catch(CustomError ex)
			{
				CustomMsgBox.ShowMsg(selsaro.VariousTech.securityAndCreditIdentity.U8ResService.GetResString("U8.AA.LoginBO.ExceptionDataSource", m_Culture) + ex.Message, m_Culture);
				LogService.WriteError("读取数据源出错：" + ex.Message + "\n" + ex.StackTrace + "\n");
			}
			//用户取消读取数据源时,线程不要继续
			catch (System.Threading.ThreadAbortException ex)
			{
				LogService.WriteInfo("ThreadAbort：" + ex.Message);
				return ;
			}
			catch (System.Exception ex)
			{
				object[] objs = new object[1];
                objs[0] = ex.GetType().ToString();
                CustomMsgBox.ShowMsg(selsaro.VariousTech.securityAndCreditIdentity.U8ResService.GetResFormatString("U8.AA.LoginBO.UnknownDataSource", objs, m_Culture), m_Culture);
				LogService.WriteError("读取数据源出现未知错误：〖" + ex.GetType().ToString() + "〗\n" + ex.Message + "\n" + ex.StackTrace + "\n");
				return;
			}
			finally
			{
				// After a cancel nothing is posted back to the form; in that case
				// StopRefreshDataSource has already cleared the flag.
				if(this.DialogResult != DialogResult.Cancel)
				{
					this.BeginInvoke(this.RefreshDataSourceDone, new object[]{alDataSource});
					refreshingDataSource = false;
					this.BeginInvoke(this.RefreshDataSourceComplete, new object[]{this, System.EventArgs.Empty});
				}
			}
		}

		/// <summary>
		/// A second request while a fetch runs is ignored. Disabling the combo also switches on the
		/// waiting bar through cboDataSource_EnabledChanged. The flag is set before Start so the
		/// worker's finally block cannot run before it.
		/// </summary>
		private void BeginRefreshDataSource(CryptographEventArgs args, UserData userInfo, CommonParameters paras)
		{
			if(refreshingDataSource)
			{
				return;
			}
			this.cboDataSource.Enabled = false;
			this.m_RefreshDSparas = paras;
			this.m_RefreshDScryArgs = args;
			this.m_RefreshDSUserInfo = userInfo;
			this.refreshDataSourceThread = new System.Threading.Thread (new ThreadStart(ThreadProcedureRefreshDS));
			refreshingDataSource = true;
			this.refreshDataSourceThread.Start();
		}

		/// <summary>
		/// Binds the list with LogicalName shown and PhysicsName as the value, then chooses the
		/// selection. With no remembered code it takes the first entry. With a code missing from
		/// the list, for example "X" among "A" and "B", it falls back to index 0 and stores that
		/// entry's code. A null or empty list clears both the combo and the industry label.
		/// </summary>
		private void fillDataSource( List<object> alDataSource)
		{
			if(alDataSource != null && alDataSource.Count != 0 )
			{
				cboDataSource.DataSource = alDataSource;
				cboDataSource.DisplayMember = "LogicalName";
				cboDataSource.ValueMember = "PhysicsName";
                if (m_dataSource == null || m_dataSource.Length == 0)
                {
                    m_dataSource = cboDataSource.SelectedValue.ToString();
                    lblIndustry.Text = GetIndustryType(this.m_dataSource, (System.Collections.Generic.List<object>)cboDataSource.DataSource);
                }
                else
                {
                    cboDataSource.SelectedValue = this.m_dataSource;
                    if (cboDataSource.SelectedIndex == -1)
                    {
                        cboDataSource.SelectedIndex = 0;
                        m_dataSource =cboDataSource.SelectedValue.ToString ();
                    }
                    lblIndustry.Text = GetIndustryType(this.m_dataSource, (System.Collections.Generic.List<object>)cboDataSource.DataSource);
                }
				
			}
			else
			{
				this.cboDataSource.DataSource = null;
				this.lblIndustry.Text = "";
			}
		}

		private void OnRefreshDataSourceComplete(object sender, EventArgs e)
		{
			// A fetch started after this one ended re-enables the combo when it ends.
			if (!refreshingDataSource)
				this.cboDataSource.Enabled = true;
		}
		/// <summary>
		/// Returns at once when no fetch is flagged. Otherwise it aborts a live worker, whose
		/// ThreadAbortException catch logs and returns, and clears the thread and the flag.
		/// </summary>
		private void StopRefreshDataSource()
		{
			if(!refreshingDataSource)
			{
				return ;
			}
			//用户取消读取数据源时,终止读取线程
			if (this.refreshDataSourceThread.IsAlive)
			{
				this.refreshDataSourceThread.Abort();
			}

			this.refreshDataSourceThread = null;
			refreshingDataSource = false;
		}
		/// <summary>
		/// The waiting bar animates exactly while the data-source combo is disabled.
		/// </summary>
		private void cboDataSource_EnabledChanged(object sender, EventArgs e)
		{
			this.graWaitingBar.Enabled = !this.cboDataSource.Enabled;
		}
		private void FrmLogin_FormClosed(object sender, FormClosedEventArgs e)
		{
			this.afterCanceled();
		}
        #endregion
		/// <summary>
		/// Builds one list entry from the remembered "A@B" style DataSource. Administrators see
		/// "A"; others see "[B]A" followed by AccName, so AccName "C" gives "[B]AC". PhysicsName
		/// keeps the full string, and FirstLogin is false.
		/// </summary>
		private void InitDataSource(UserData data)
		{
			DataSourceContext dataSrc = new DataSourceContext();
			dataSrc.UserInfoEx = new UserInfoHead();
			string[] strArr = data.DataSource.Split(new char[]  {'@'});
			if(U8SystemInfo.IsAdmin_AA(data.UserId) == true)
			{
				dataSrc.LogicalName = strArr[0];
			}
			else
			{
                dataSrc.LogicalName = "[" + strArr[1] + "]" + strArr[0] + data.AccName;
			}
			dataSrc.PhysicsName = data.DataSource;
			dataSrc.UserInfoEx.FirstLogin = false;
			List<object> alDataSource = new List<object>();
			alDataSource.Add(dataSrc);
			this.fillDataSource(alDataSource);
		}

		/// <summary>
		/// Closing on Cancel comes from the button's DialogResult of Cancel set in
		/// InitializeComponent, not from this handler.
		/// </summary>
		private void cmdCancel_Click(object sender, EventArgs e)
		{

		}
		#endregion
		#endregion
	}
}
