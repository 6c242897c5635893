/*
 * Runs a client login session. It resolves a two-letter sub-system id and an application server,
 * then either shows a login dialog or authenticates directly, and keeps the resulting token,
 * decrypted user data and registered sub-systems for later calls. SendSymmetricKey creates a
 * TripleDES provider keyed from a fresh GUID token id. Authenticate encrypts the credentials with
 * it, dispatches them to the credit identity service, and decrypts the returned user data with a
 * key derived from that id. SubLogin, GetLoginInfo, ModifyUserPassword and ShutDown rely on state
 * left by a successful Authenticate, and most server calls first run BeforeCallLoginBO so the
 * shared server address matches m_AppServer. Most failures are recorded in the m_ErrDescript,
 * m_ResourceId and m_ResArg triple, which ErrDescript and GetLastErrorResID expose; a few public
 * methods rethrow them as plain exceptions.
 */
using System;
using System.Xml;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security;
using System.Runtime.InteropServices;
using SelsaRo.U8.Framework.LoginContext;
using System.Net;
using selsaro.VariousTech.securityAndCreditIdentity;
using UFIDA.U8.Framework.Login.UIForm;
using UFIDA.U8.Framework.Lib.Context;
using UFIDA.U8.Framework.Login.BO.ConnectionHealth;
using SelsaRo.U8.Framework.InvokeService.AssemblyUtil;
namespace SelsaRo.U8.Framework.Login.UI
{
    /// <summary>
    /// The fixed Guid gives the class a stable COM identity, and ClassInterfaceType.None means COM
    /// clients reach it only through the interfaces it implements, _clsLogin and IDisposable, not
    /// through a generated class interface.
    /// </summary>
    [Guid("f11ba142-3738-4632-9364-e873ba72daa9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class clsLogin :_clsLogin,IDisposable
    {
        private const int TDES_KEY_SIZE_BITS = 192;
        /// <summary>
        /// Target application server for this instance. BeforeCallLoginBO compares it with the
        /// server stored in Cryptography.LoginInfo and re-points the shared connection when they
        /// differ, so assigning it alone does not redirect calls.
        /// </summary>
        private string m_AppServer;
        /// <summary>
        /// Holds the plain user id until Authenticate runs; after that it holds the encrypted id,
        /// so any retry must first reload the plain value.
        /// </summary>
        private string m_UserId;
        /// <summary>
        /// Same life cycle as m_UserId: plain text before Authenticate, ciphertext after it.
        /// </summary>
        private string m_UserPWD;
        /// <summary>
        /// Null until SendSymmetricKey runs. Authenticate and ModifyUserPassword call it without a
        /// null check, so a key must be sent before either of them.
        /// </summary>
        private SymmetricCryptography symm = null;
        /// <summary>
        /// Data source name, possibly given an "x@" prefix by InternalLogin. It is cleared on every
        /// failed Authenticate.
        /// </summary>
        private string m_dataSource;
        private string m_Culture;
        /// <summary>
        /// Operation date string. The direct login path fills it with today's date in yyyy-MM-dd
        /// form when none is given.
        /// </summary>
        private string m_dCurDate;
        /// <summary>
        /// Per-sub-system data returned by SubAuthenticate, keyed by the sub-system id passed to
        /// SubLogin. It is null until a successful Authenticate creates it, and each new successful
        /// login replaces it with an empty dictionary.
        /// </summary>
        Dictionary<string, SubSystemDataHead> m_SubInfosCollection;
        /// <summary>
        /// Cache used by the three-argument IsDemoToSubSystem, keyed by the token uuid concatenated
        /// with the sub-system id. It is created on first use.
        /// </summary>
        Dictionary<string, SubSystemDataHead> m_SubInfosExCollection = null;
        /// <summary>
        /// Decrypted user data from the last successful Authenticate. Null before that, and most
        /// helpers that dereference it need a completed login.
        /// </summary>
        private UserData m_curLoginInfo = null;
        /// <summary>
        /// True when the server reported the serial number as not registered. After a successful
        /// dialog login this triggers the registration form.
        /// </summary>
        private bool m_UnRegSerialNum = false;
        private _AuditorContext m_Auditor;
        /// <summary>
        /// Filled only by SetProcessVariate. ShutDown compares its user id with the current login
        /// to choose a re-login style shutdown.
        /// </summary>
        private UserData m_reLoginInfo;
        /// <summary>
        /// Text of the last error, read by ErrDescript. It is not reset on success, so it may
        /// describe an earlier failure.
        /// </summary>
        private string m_ErrDescript = "";
        /// <summary>
        /// Reused result object for GetLastErrorResID.
        /// </summary>
        private ResServiceHead m_ErrorRes = null;
        private string m_ResArg = string.Empty;
        /// <summary>
        /// Resource id of the last error. Empty means the error came from a plain exception message
        /// with no resource, which GetLastErrorResID reports as null.
        /// </summary>
        private string m_ResourceId = "";
        private bool m_IsCompanyVer = false;
        /// <summary>
        /// XML token returned by Authenticate. InsertElementToXML later adds AppServerName and
        /// Auditor elements to it. An empty value means no completed login, which SubLogin and
        /// ModifyUserPassword check.
        /// </summary>
        private string m_userToken = string.Empty;
        private string m_SubId = string.Empty;
        /// <summary>
        /// GUID string created by SendSymmetricKey. It seeds the symmetric key and IV and is sent
        /// as the uuid in most dispatches. InternalShutDown sets it to null, and Dispose shuts down
        /// only while it is non-empty.
        /// </summary>
        private string m_TokenID = string.Empty;
        private string m_AppServerSerial = string.Empty;
        private string m_WorkStationSerial = string.Empty;
        /// <summary>
        /// Sent with SubAuthenticate. If it is empty when login starts, InternalLogin fills it with
        /// the machine name.
        /// </summary>
        private string m_WorkStationName = string.Empty;

        /// <summary>
        /// Keep-alive watcher started after a successful Authenticate. It is stopped by shutdown
        /// and toggled by SetTimerState.
        /// </summary>
        private ConnectingLoginBO PeriodConnecting = null;
        /// <summary>
        /// Second watcher, built from the current login data and managed alongside
        /// PeriodConnecting.
        /// </summary>
        private ConnectingRightServer rightConnecting = null;
        #region “PROTECTED”
        /// <summary>
        /// Last error text. It stays set until a later failure overwrites it.
        /// </summary>
        public String ErrDescript
        {
            get
            {
                return m_ErrDescript;
            }
        }
        /// <summary>
        /// Copied from the server reply during a successful Authenticate; false before that.
        /// </summary>
        public bool IsCompanyVer
        {
            get
            {
                return m_IsCompanyVer;
            }
        }
        /// <summary>
        /// Write-only. Setting it before login overrides the machine name that InternalLogin would
        /// otherwise use.
        /// </summary>
        public string WorkStationName
        {
            set
            {
                m_WorkStationName = value;
            }
        }

        /// <summary>
        /// Write-only. A value set here takes precedence over the saved or system culture in both
        /// login paths.
        /// </summary>
        public string LanguageID
        {
            set
            {
                m_Culture = value;
            }
        }
        /// <summary>
        /// 获取和设置通行证
        /// </summary>
        public string userToken
        {
            // Returns this instance's token, including any elements added by InsertElementToXML.
            get
            {
                return m_userToken;
            }
            set
            {
                // The value goes only into Cryptography.m_userToken, which GetLoginInfo(),
                // GetSubLoginInfo and GetProcessVariate read. The getter keeps returning
                // m_userToken, which only Authenticate and the Auditor setter change.
                Cryptography.m_userToken = value;
            }
        }
        /// <summary>
        /// 获取数据源
        /// </summary>
        public string dataSource
        {
            get
            {
                return m_dataSource;
            }
        }

        public _AuditorContext Auditor
        {
            set
            {
                // A fresh AuditorContext is built, so later changes to the caller's object do not
                // reach the stored auditor.
                m_Auditor = new AuditorContext();
                m_Auditor.AuditorId = value.AuditorId;
                m_Auditor.AuditorName = value.AuditorName;

                // Requires a completed login: m_curLoginInfo is dereferenced here without a null
                // check.
                m_curLoginInfo.Auditor = m_Auditor;
                
                // The auditor is serialized and written into the token's Auditor element as the
                // Name attribute. It is encrypted with symm when a key exists and written as plain
                // XML otherwise. Because the token is rewritten, m_userToken changes while
                // Cryptography.m_userToken does not.
                string strXml = CustomXmlSerializer.Serialize("AuditorContext", m_Auditor);
                m_userToken = InsertElementToXML(m_userToken, "Auditor", "Name", symm!=null? symm.EncryptString(strXml):strXml);
            }
        }

        /// <summary>
        /// 注销登录。
        /// </summary>
        public void ShutDown()
        {
            // Re-login is chosen only when a suspended session restored by SetProcessVariate
            // belongs to the same user as the current login. Every other case, including no
            // current login, is a normal logout.
            if (m_reLoginInfo != null && m_reLoginInfo.UserId != null && m_curLoginInfo != null && m_reLoginInfo.UserId == m_curLoginInfo.UserId)
            {
                //重登陆
                InternalShutDown(true);
            }
            else
            {
                //正常登出
                InternalShutDown(false);
            }
        }

        /// <summary>
        /// Tells the server to drop the symmetric provider for this token id and stops both
        /// watchers. Every exception is logged and swallowed, so callers, including Dispose, never
        /// see a shutdown failure.
        /// </summary>
        private void InternalShutDown(bool relogin)
        {
            try
            {
                OpenContext();
                BeforeCallLoginBO();
                // Timers are stopped before the server call so no keep-alive fires against a
                // session that is being removed.
                if (PeriodConnecting != null)
                    PeriodConnecting.StopTimer();

                if (rightConnecting != null)
                    rightConnecting.StopTimer();

                UserData tmpData = new UserData();
                tmpData.uuid = m_TokenID;
                tmpData.cSubID = m_SubId;

                // Before any successful login m_curLoginInfo is null, so the id last typed in is
                // sent instead. In that case no authentication mode is sent.
                if ((m_curLoginInfo == null ) || (m_curLoginInfo.UserId.Length==0))
                {
                    tmpData.UserId = m_UserId;
                }
                else
                {
                    tmpData.UserId = m_curLoginInfo.UserId;
                    tmpData.AuthenMode = m_curLoginInfo.AuthenMode;
                }
                CommonParameters oParam = new CommonParameters();
                // Para2 carries the re-login flag chosen by ShutDown.
                oParam.Para2 = relogin;
                CommonFunction.CallCreditIdentity().BFDispatch("deletesymmprovider", tmpData, ref oParam);
                // Clearing the id keeps Dispose from sending a second shutdown.
                m_TokenID = null;
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }
            finally
            {
                CloseContext();
            }
        }
        #endregion

        #region 新接口方法
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="pSubId"></param>
        /// <param name="UserId"></param>
        /// <param name="Pwd"></param>
        /// <param name="appServer"></param>
        /// <param name="operDate"></param>
        /// <param name="dataSource"></param>
        /// <param name="WorkStationSerial"></param>
        /// <returns></returns>
        public bool login(string pSubId, string UserId, string Pwd, string appServer, string operDate, string dataSource,
                       string WorkStationSerial)
        {
            // Direct login with credentials and no password change or forced kick-out. An empty
            // user id or data source still falls back to the login dialog.
            return InternalLogin(pSubId,UserId,Pwd,appServer,operDate,dataSource,WorkStationSerial,false,"",false,false);
        }
        /// <summary>
        /// 登录登录界面。
        /// </summary>
        /// <param name="pSubId">子系统ID。</param>
        /// <returns>true--成功；false--失败。</returns>
        public bool login(string pSubId)
        {
            // With only a sub-system id, the user id and data source are empty, so InternalLogin
            // always shows the login dialog.
            return InternalLogin(pSubId, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,false,"",false,false);
        }
        /// <summary>
        /// 外挂方式登录登录。
        /// </summary>
        /// <param name="pSubId">子系统ID。</param>
        /// <param name="UserId">用户名。</param>
        /// <param name="Pwd">密码。</param>
        /// <returns>true--成功；false--失败。</returns>
        public bool login(string pSubId, string UserId, string Pwd)
        {
            // A data source is still missing, so the dialog opens pre-filled with this user and
            // password.
            return InternalLogin(pSubId, UserId, Pwd, string.Empty,string.Empty,string.Empty,string.Empty,false,"",false,false);
        }
        /// <summary>
        /// 根据登录对话框登录。
        /// </summary>
        /// <returns>true--成功；false--失败。</returns>
        public bool login()
        {
            // The empty sub-system id fails the two-character check in InternalLogin, so this
            // overload always returns false with the InvalidateSubID error set.
            return InternalLogin(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,false,"",false,false);
        }
        /// <summary>
        /// 登录
        /// </summary>
        /// <returns>true--成功；false--失败。</returns>
        public bool login(string pSubId, string UserId, string Pwd, string appServer, string operDate, 
                     string dataSource, string WorkStationSerial,//注册号
                     bool ChangePwd, string NewPassword, bool KickOutWorkStation)
        {
            // The only entry point that forwards a password change request and the kick-out flag
            // to Authenticate in the direct path.
            return InternalLogin(pSubId,UserId,Pwd,appServer,operDate,dataSource,WorkStationSerial,ChangePwd,NewPassword,KickOutWorkStation,false);
        }
        /// <summary>
        /// 登录
        /// </summary>
        /// <returns>true--成功；false--失败。</returns>
        public bool login(string pSubId,string UserId, string Pwd, string appServer, string operDate,
                     string dataSource, string WorkStationSerial,//注册号
                     bool ShowLoginForm)
        {
            // ShowLoginForm true forces the dialog even when user id and data source are supplied.
            return InternalLogin(pSubId, UserId, Pwd, appServer, operDate, dataSource, WorkStationSerial, false, "", false, ShowLoginForm);
        }
        /// <summary>
        /// 挂起当前登录
        /// </summary>
        public ProcessVariateHead GetProcessVariate()
        {
            // Takes a snapshot of the shared session state from Cryptography and stops the
            // watchers, so another session can take over. SetProcessVariate restores the same four
            // values. reLoginInfo is not filled here.
            ProcessVariateHead pVariate=new ProcessVariateHead();
            pVariate.DataSource = Cryptography.m_DataSource;
            pVariate.UserToken=Cryptography.m_userToken;
            pVariate.Symm = Cryptography.symm;
            pVariate.LoginInfo = Cryptography.LoginInfo;
            SetTimerState(true);
            return pVariate;
        }
        /// <summary>
        /// 激活挂起的登录
        /// </summary>
        /// <param name="ProcessVariate"></param>
        public void SetProcessVariate(ProcessVariateHead ProcessVariate)
        {
            // Dropping the cached credit identity first makes later calls use the restored
            // LoginInfo's server.
            CommonFunction.ClearCreditIdentity();
            Cryptography.m_DataSource=ProcessVariate.DataSource;
            Cryptography.m_userToken=ProcessVariate.UserToken;
            Cryptography.symm=ProcessVariate.Symm;
            Cryptography.LoginInfo=ProcessVariate.LoginInfo;
            // ShutDown uses this to detect a re-login of the same user.
            m_reLoginInfo = ProcessVariate.reLoginInfo;
            // Restarting the timers may create a right-server watcher from the restored token; see
            // SetTimerState.
            SetTimerState(false);
        }
        /// <summary>
        /// 子系统注册
        /// </summary>
        /// <param name="SubId"></param>
        /// <returns></returns>
        public ProductContext SubLogin(string SubId)
        {
            // Registers one sub-system under the current login. It needs a non-empty m_userToken;
            // without one it records the NotCompleteLogin error and returns null. The server's
            // SubSystemDataHead is stored by SubId so GetSubLoginInfo, GetTaskID and SubLogout can
            // use it, and the returned context carries the token, the sub-system id and the
            // server-assigned task id.
            BeforeCallLoginBO();
            LogService.WriteInfo("begin SubLogin:" + SubId);

            CalledContext cContext = new CalledContext();
            if (m_userToken == null || m_userToken.Length == 0)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NotCompleteLogin");
                m_ResourceId = "U8.AA.LoginBO.NotCompleteLogin";
                m_ResArg = string.Empty;
                return null;
            }
            string tmpTaskID = string.Empty;
            CommonParameters Parameters;
            try
            {
                Parameters = new CommonParameters();
                // Para1 sends the workstation name and Para3 the requested id. On return the
                // server has replaced Para3 with the sub-system data, which is why it is cast
                // below.
                Parameters.Para1 = m_WorkStationName;
                Parameters.Para3 = SubId;
                UserData cData = new UserData();
                cData.uuid = m_TokenID;
                LogService.WriteInfo("begin SubAuthenticate");
                CommonFunction.CallCreditIdentity().BFDispatch("SubAuthenticate", cData, ref Parameters);
                LogService.WriteInfo("end SubAuthenticate");
                // The indexer overwrites an earlier entry, so calling SubLogin twice for one id
                // keeps only the newest data.
                m_SubInfosCollection[SubId] = (SubSystemDataHead)Parameters.Para3;
                tmpTaskID = m_SubInfosCollection[SubId].TaskID;
            }
            catch (CustomError cErr)
            {
                // On failure no entry is stored, and the error triple records the cause.
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                return null;
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                return null;
            }

            cContext.token = m_userToken;
            cContext.subId = SubId;
            cContext.TaskID = tmpTaskID;

            ProductContext pContext = new ProductContext();
            pContext.calledContext = cContext;
            LogService.WriteInfo("end SubLogin");
            return pContext;
        }
        /// <summary>
        /// 子系统注销
        /// </summary>
        /// <param name="SubId"></param>
        public void SubLogout(string SubId)
        {
            // Ids that were never logged in through SubLogin, or whose entry is null, are ignored.
            if (!m_SubInfosCollection.ContainsKey(SubId)) return;
            SubSystemDataHead subInfo = m_SubInfosCollection[SubId];
            if (subInfo != null)
            {
                BeforeCallLoginBO();
                UserData cData = new UserData();
                cData.uuid = m_TokenID;
                CommonParameters Parameters = new CommonParameters();
                Parameters.Para3 = subInfo;
                Parameters.Para1 = SubId;
                LogService.WriteInfo("Subid:" + SubId + " LSSubid:" + subInfo.LSSubId);
                try
                {
                    // Server errors are swallowed so the local entry is removed even when the
                    // logout call fails.
                    CommonFunction.CallCreditIdentity().BFDispatch("SubLogout", cData, ref Parameters);
                }
                catch
                {
                }
                m_SubInfosCollection.Remove(SubId);
            }
        }
        #endregion
        #region 旧接口方法
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="pSubId"></param>
        /// <param name="UserId"></param>
        /// <param name="Pwd"></param>
        /// <param name="appServer"></param>
        /// <param name="operDate"></param>
        /// <param name="dataSource"></param>
        /// <param name="WorkStationSerial"></param>
        /// <param name="ChangePwd"></param>
        /// <param name="NewPassword"></param>
        /// <param name="KickOutWorkStation"></param>
        /// <param name="ShowLoginForm"></param>
        /// <returns></returns>
        private bool InternalLogin(string pSubId, string UserId,string Pwd,string appServer,string operDate,string dataSource,
            string WorkStationSerial,
            bool ChangePwd,string NewPassword,
            bool KickOutWorkStation,
            bool ShowLoginForm)
        {
            // Central login routine behind every login overload. It validates the sub-system id,
            // chooses the server, workstation serial and culture, then takes one of two paths. The
            // dialog path loops until authentication succeeds or the user cancels. The direct path
            // sends a fresh key and authenticates once. Returns true only when Authenticate
            // succeeded.
            LogService.WriteInfo("begin login");
            bool tag = false;
            String dllname = string.Empty;
            // m_SubId keeps the whole upper-cased argument, including any "@dll" part. It names
            // the saved-settings entry used by GetConfigFromFile and SaveConfig2File, while the
            // split pSubId below is not upper-cased.
            m_SubId = pSubId.ToUpper();
            // Each login starts from a fresh LoginInfo, so server and user data from an earlier
            // session do not leak into this one.
            Cryptography.LoginInfo = new UserData();
            if (WorkStationSerial == null || WorkStationSerial.Length == 0)
            {
                // Without a supplied serial, the workstation GUID plus a fixed suffix is used.
                WorkStationSerial = GetSerial();
            }
            m_WorkStationSerial = WorkStationSerial;

            if (m_WorkStationName == null || m_WorkStationName.Length == 0)
            {
                m_WorkStationName = GetWorkStationName();
            }
            m_UserId = UserId == null ? "" : UserId;
            m_UserPWD = Pwd == null ? "" : Pwd;
            m_dataSource = dataSource == null ? "" : dataSource;
            m_dCurDate = operDate == null ? "" : operDate;

            //登入子系统
            string[] subParams = pSubId.Split('@');
            if (subParams.Length == 2)
            {
                pSubId = subParams[0];
                dllname = subParams[1];
            }
            // The sub-system id must be exactly two characters; anything else returns false before
            // any server or dialog work.
            if (pSubId.Length == 0 || pSubId.Length != 2)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.InvalidateSubID");
                m_ResourceId = "U8.AA.LoginBO.InvalidateSubID";
                m_ResArg = string.Empty;
                return false;
            }
            UserData tmpInfo=new UserData();

            LogService.WriteInfo("begin  appServer");
            // Server priority: the explicit argument, then the server saved from the last dialog
            // login for this sub-system, then the system default. In the dialog path tmpInfo also
            // keeps the saved user, data source and culture, which pre-fill the form.
            if (appServer == null || appServer.Length == 0)
            {
                tmpInfo = GetConfigFromFile();
                if (tmpInfo.AppServer == null || tmpInfo.AppServer.Length == 0)
                    m_AppServer = GetAppServerName();
                else
                    m_AppServer = tmpInfo.AppServer;
            }
            else {
                m_AppServer = appServer;
            }
            LogService.WriteInfo("end  appServer");
            Cryptography.LoginInfo.AppServer = m_AppServer;
            // The cached service client is dropped right after the server changes, the same
            // pairing BeforeCallLoginBO uses.
            CommonFunction.ClearCreditIdentity();
            LogService.WriteInfo("end  ClearCreditIdentity");
            //外挂方式登录
            if (m_UserId.Length == 0 || m_dataSource.Length == 0 || ShowLoginForm)
            {
                if (m_UserId.Length != 0)
                    tmpInfo.UserId = m_UserId;
                if (m_dataSource.Length != 0)
                    tmpInfo.DataSource = m_dataSource;
                // Culture priority for the dialog: the LanguageID property, then the saved value,
                // then the system culture.
                if (m_Culture == null || m_Culture.Length == 0)
                {
                    if (tmpInfo.LanguageID==null||tmpInfo.LanguageID.Length==0)
                    {
                        LogService.WriteInfo("begin  GetCultureInfo");
                        tmpInfo.LanguageID = CommonFunction.GetCultureInfo();
                        LogService.WriteInfo("end  GetCultureInfo");
                    }
                }
                else
                {
                    tmpInfo.LanguageID = m_Culture;
                }
                tmpInfo.AppServer = m_AppServer;
                tmpInfo.cSubID = m_SubId;
                tmpInfo.WorkStationSerial = m_WorkStationSerial;
                // The caller's date is passed only when the system is set not to show the last
                // operation date; otherwise the saved date from the file stays.
                if ((!new U8SystemInfo().IsShowLastOperDate()))
                {
                    tmpInfo.operDate = m_dCurDate;
                }
                tmpInfo.Password = m_UserPWD;
                LogService.WriteInfo("begin  new UFLoginForm");
                FrmLogin openLoginForm = new FrmLogin(tmpInfo);
                LogService.WriteInfo("end  new UFLoginForm ");

                // Every time the form settles on a server, a new key pair is generated. This keeps
                // symm and m_TokenID in step with the server the user finally picks.
                openLoginForm.AfterAppServerDone += OnAfterAppServerDone;

                // Lets the form encrypt values with this instance's key and stamps them with the
                // current token id.
                openLoginForm.EncryptStringDone += OnEncryptString;

                // Keeps reshowing the dialog after failed attempts. Only a successful Authenticate
                // or a cancel ends the loop.
                while (!tag)
                {
                    LogService.WriteInfo("begin  ShowDialog" + Cryptography.LoginInfo.AppServer);
                    if (openLoginForm.ShowDialog() == DialogResult.OK)
                    {
                        m_UserId = openLoginForm.User;
                        m_UserPWD= openLoginForm.Pwd;
                        m_AppServer = openLoginForm.domainName;
                        m_dataSource = openLoginForm.dataSource;
                        m_dCurDate = openLoginForm.curDate;
                        m_Culture = openLoginForm.CultureID;
                        // ShowLoginForm is passed as true so Authenticate also asks for a CA PIN
                        // when needed and saves the settings for the next dialog login.
                        tag = Authenticate(pSubId,true, String.Empty, openLoginForm.ChangePwd, openLoginForm.NewPassword,false,dllname);
                        if (!tag)
                        {
                            if(m_ErrDescript.Length!=0)
                            {
                                // A duplicate-login error lets the user confirm and retry with
                                // KickOutWorkStation set, which asks the server to remove the
                                // other session.
                                if (m_ResourceId == "U8.AA.LoginBO.ErrorDuaLogin")
                                {
                                    DialogResult res = CustomMsgBox.ShowMsg(m_ErrDescript, m_Culture, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    if (res == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        // These must be reloaded from the form because the failed
                                        // Authenticate left m_UserId and m_UserPWD holding
                                        // ciphertext. Retrying without this would encrypt them
                                        // twice.
                                        m_dataSource = openLoginForm.dataSource;
                                        m_UserId = openLoginForm.User;
                                        m_UserPWD = openLoginForm.Pwd;
                                        tag = Authenticate(pSubId, true, string.Empty
                                            , openLoginForm.ChangePwd, openLoginForm.NewPassword,true,dllname);
                                        if (!tag && m_ErrDescript.Length != 0)
                                        {
                                            CustomMsgBox.ShowMsg(m_ErrDescript);
                                        }
                                        else if (tag)
                                            ShowFormRegSerialNum(m_UnRegSerialNum);
                                    }
                                }
                                else
                                {
                                    CustomMsgBox.ShowMsg(m_ErrDescript);
                                }
                            }
                        }
                        else
                        {
                            //检查未注册
                            ShowFormRegSerialNum(m_UnRegSerialNum);
                        }
                    }
                    else
                    {
                        // A cancel records the CancelLogin error, restores the server chosen
                        // before the dialog, drops the cached service client and returns false.
                        m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.CancelLogin");
                        m_ResourceId = "U8.AA.LoginBO.CancelLogin";
                        m_ResArg = string.Empty;
                        Cryptography.LoginInfo.AppServer = tmpInfo.AppServer;
                        CommonFunction.ClearCreditIdentity();
                        openLoginForm.Dispose();
                        return tag;
                    }
                }
                openLoginForm.Dispose();
                openLoginForm = null;
                // Only reached after a successful Authenticate, so the shared data source becomes
                // the one the user logged into.
                Cryptography.m_DataSource = m_dataSource;
            }
            else
            {
                // A data source without "@" is given a prefix. If the shared data source is
                // "A@999" and the argument is "001", the result is "A@001"; with no shared value
                // it becomes "#@001".
                if (m_dataSource.IndexOf("@") < 0)
                {
                    if (Cryptography.m_DataSource == null || Cryptography.m_DataSource.Length == 0)
                    {
                        m_dataSource = "#@" + m_dataSource;
                    }
                    else
                    {
                        string[] tmp = Cryptography.m_DataSource.Split('@');
                        m_dataSource = tmp[0] + "@" + m_dataSource;
                    }
                }
                if (operDate == null || operDate.Length == 0)
                {
                    operDate = System.DateTime.Now.ToString("yyyy-MM-dd");
                }
                // Culture fallback for direct login: the LanguageID property, then the resource
                // service locale, then the system culture.
                if (m_Culture == null || m_Culture.Length == 0)
                {
                    m_Culture = U8ResService.GetLocaleID();
                    if (m_Culture == null || m_Culture.Length == 0)
                    {
                        m_Culture = CommonFunction.GetCultureInfo();
                    }
                }
                m_dCurDate = operDate;
                // Authenticate calls symm without a null check, so a key must exist first. The
                // dialog path gets its key from OnAfterAppServerDone instead.
                SendSymmetricKey();
                tag = Authenticate(pSubId,false,String.Empty, ChangePwd, NewPassword, KickOutWorkStation,dllname);
            }
            return tag;
        }

        /// <summary>
        /// Form callback run after the user settles on a server. It copies a non-empty server from
        /// CommonAPI.LoginInfo into the shared LoginInfo before a new key is generated.
        /// </summary>
        private void OnAfterAppServerDone()
        {
            //这个事件放在这里是因为Login页面加载时会创建对象SymmCrypto
            if (CommonAPI.LoginInfo != null && !String.IsNullOrEmpty(((UserData)CommonAPI.LoginInfo).AppServer))
                Cryptography.LoginInfo.AppServer = ((UserData)CommonAPI.LoginInfo).AppServer;

            // Replaces symm and m_TokenID; any value encrypted under the previous key can no
            // longer be matched to the new token id.
            SendSymmetricKey();
        }

        /// <summary>
        /// Encryption hook shared by the login form and InternalGetDataSource. Without a key,
        /// DesValue is left as the caller set it, but the current token id is always supplied.
        /// </summary>
        private void OnEncryptString(object sender, CryptographEventArgs args)
        {
            if (symm != null)
                args.DesValue = symm.EncryptString(args.SrcValue);
            args.uuid = m_TokenID;
        }
        /// <summary>
        /// 内部登录。
        /// </summary>
        /// <param name="ShowLoginForm"></param>
        /// <returns></returns>
        private bool Authenticate(string pSubId,bool ShowLoginForm, String DecodeUserId, bool ChangePwd,
            string NewPassword,bool KickOutWorkStation,string dllname)
        {
            // Sends the encrypted credentials and returns true only when the server issues a
            // non-empty token. On success it also decrypts the user data, publishes the session to
            // Cryptography and the platform context, and starts both watchers. On any failure it
            // clears m_dataSource, fills the error triple and returns false. Precondition: symm
            // must exist.
            bool res = false;
            try
            {
                // The incoming DecodeUserId is ignored and replaced by the plain user id, kept for
                // after encryption.
                DecodeUserId = m_UserId;
                string DecodePassword = m_UserPWD;

                // From here the fields hold ciphertext, which is why the duplicate-login retry in
                // InternalLogin reloads them.
                m_UserId = symm.EncryptString(m_UserId);
                m_UserPWD = symm.EncryptString(m_UserPWD);

                UserData authenInfo = new UserData();
                authenInfo.UserId = m_UserId;
                authenInfo.Password = m_UserPWD;
                authenInfo.uuid = m_TokenID;
                authenInfo.cSubID = pSubId;
                authenInfo.AppServer = m_AppServer;
                authenInfo.DataSource = m_dataSource;
                authenInfo.operDate = m_dCurDate;
                authenInfo.LanguageID = m_Culture;
                authenInfo.WorkStationSerial = m_WorkStationSerial;

                LoginedDataHead pData = new LoginedDataHead();
                pData.ChangePwd = ChangePwd;
                // The new password is encrypted even when ChangePwd is false, so NewPassword must
                // not be null.
                pData.NewPassword = symm.EncryptString(NewPassword);
                pData.KickOutWorkStation = KickOutWorkStation;
                OpenContext();
                CommonParameters Param = new CommonParameters();
                Param.Para3 = pData;

                // Para1 carries process information that includes the optional dll name taken from
                // the sub-system argument.
                Param.Para1 = CommonFunction.GetCurrentProcessInfo(dllname);

                // The reply overwrites the parameters: Para1 becomes the token, Para2 tells
                // whether the serial is registered, and Para3 returns the login data with the
                // encrypted user information.
                CommonFunction.CallCreditIdentity().BFDispatch("Authenticate", authenInfo, ref Param);
                m_userToken = Param.Para1;
                m_UnRegSerialNum = !Param.Para2;
                pData = (LoginedDataHead)Param.Para3;

                // An empty token counts as failure even when the dispatch did not throw.
                if (m_userToken == null || m_userToken.Length == 0)
                {
                    m_dataSource = string.Empty;
                    m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NullToken");
                    m_ResourceId = "U8.AA.LoginBO.NullToken";
                    m_ResArg = string.Empty;
                    res = false;
                    return res;
                }
                res = true;
                m_IsCompanyVer = pData.IsCompanyVer;
                // Restores the plain id for SaveCultureInLocal below. The server received the
                // encrypted one.
                authenInfo.UserId = DecodeUserId;
                // The user data is decrypted with a key derived from authenInfo.uuid, which is the
                // m_TokenID that seeded symm.
                m_curLoginInfo = DecryptUserData(authenInfo.uuid, (string)pData.UserInfo);

                if (ShowLoginForm)
                {
                    // Certificate logins need a PIN before the session is accepted. Closing the
                    // PIN form returns false at once, without publishing anything.
                    if (m_curLoginInfo.AuthenMode == (int)AuthenticationMode.CAAuthen)
                    {
                        FrmCAPin ca = new FrmCAPin(m_curLoginInfo);
                        if (ca.ShowDialog() != DialogResult.OK)
                        {
                            return false;
                        }
                        ca.Dispose();
                    }

                    // Only dialog logins save user, server, data source, culture, account name,
                    // industry type and date, which GetConfigFromFile reads back to pre-fill the
                    // next dialog.
                    SaveConfig2File(m_curLoginInfo);
                }
                // Publishing here makes the login visible to GetProcessVariate, GetLoginInfo() and
                // other users of Cryptography.
                Cryptography.symm = symm;
                Cryptography.m_userToken = m_userToken;

                UFIDA.U8.Framework.Lib.Context.UFPlatformContext.Current.Token = m_userToken;
                UFIDA.U8.Framework.Lib.Context.UFPlatformContext.CurrentUserData =
                    CommonFunction.ConvertToMemUserData(m_curLoginInfo);

                // After this line m_userToken carries an AppServerName element, while the copies
                // already handed to Cryptography and the platform context do not.
                m_userToken = InsertElementToXML(m_userToken, "AppServerName", "Name", Cryptography.LoginInfo.AppServer);
                Cryptography.LoginInfo.ProtocolPort = m_curLoginInfo.ProtocolPort;
                // Each successful login starts with no registered sub-systems and fresh keep-alive
                // watchers.
                m_SubInfosCollection = new Dictionary<string, SubSystemDataHead>();
                PeriodConnecting = new ConnectingLoginBO(m_curLoginInfo);
                PeriodConnecting.StartTimer();
                rightConnecting = new ConnectingRightServer(m_curLoginInfo);
                rightConnecting.StartTimer();
                CommonFunction.SaveCultureInLocal(authenInfo, ShowLoginForm);
            }
            catch (WebException cErr)//调用Web服务网络连接异常
            {
                m_dataSource = string.Empty;
                m_ErrDescript = U8ResService.GetResStringEx("U8.AA.LoginBO.ExceptionIIS2");
                m_ResourceId = "U8.AA.LoginBO.ExceptionIIS2";
                LogService.WriteError("Login fail:〖" + cErr.GetType().ToString() + "〗\n" + cErr.Message + "\n" + cErr.StackTrace + "\n");
                res = false;
            }
            catch (CustomError cErr)
            {
                m_dataSource = string.Empty;
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                res = false;
            }
            catch (Exception e)
            {
                m_dataSource = string.Empty;
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                res = false;
            }
            // Reached on every path except the early returns, which skip it.
            CloseContext();
            return res;
        }

        /// <summary>
        /// Creates a new TripleDES provider and a new GUID token id, then derives key and IV from
        /// that id. DecryptUserData derives its key the same way from a uuid, so data encrypted for
        /// this id can be decrypted there. It always returns true; a failure in GenerateKey
        /// propagates after the finally block.
        /// </summary>
        private bool SendSymmetricKey()
        {
            OpenContext();
            LogService.WriteInfo("begin SendSymmetricKey");
            symm = new selsaro.VariousTech.securityAndCreditIdentity.SymmetricCryptography(SymmetricProvider.TripleDES);
            m_TokenID = Guid.NewGuid().ToString();
            try
            {
                byte[] key = null;
                byte[] iv = null;
                CommonAPI.GenerateKey(m_TokenID, ref key, ref iv, SymmetricProvider.TripleDES);
                symm.Key = key;
                symm.IV = iv;
                LogService.WriteInfo("end SendSymmetricKey");
            }
            finally
            {
                CloseContext();
            }
            return true;
        }

        /// <summary>
        /// Finalization is suppressed before disposal, so the finalizer never repeats the work.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Only an explicit Dispose calls ShutDown, and only while a token id exists. The finalizer
        /// passes false, so no server call is made during finalization.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_TokenID != null && m_TokenID.Length != 0)
                {
                    ShutDown();
                }
            }
        }

        ~clsLogin()
        {
            Dispose(false);
        }
        /// <summary>
        /// 获取当前用户的登录信息。
        /// </summary>
        /// <returns>当前用户的登录信息。</returns>
        public UserData GetLoginInfo()
        {
            // Needs a published session token; otherwise it records NotCompleteLogin and returns
            // null.
            if (Cryptography.m_userToken == null || Cryptography.m_userToken.Length == 0)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NotCompleteLogin");
                m_ResourceId = "U8.AA.LoginBO.NotCompleteLogin";
                m_ResArg = string.Empty;
                return null;
            }

            UserData userInfo;
            //使用协作
            if (m_curLoginInfo == null || m_curLoginInfo.UserId == null || m_curLoginInfo.UserId.Length == 0)
            {
                if (Cryptography.LoginInfo.UserId == null || Cryptography.LoginInfo.UserId.Length == 0)
                {
                    Cryptography.LoginInfo = InternalGetConfigFromMem(Cryptography.m_userToken);
                    if (Cryptography.LoginInfo.UserId == null || Cryptography.LoginInfo.UserId.Length == 0)
                    {
                        m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.TimeoutLogin");
                        m_ResourceId = "U8.AA.LoginBO.TimeoutLogin";
                        m_ResArg = string.Empty;
                        return null;
                    }
                }
                userInfo = Cryptography.LoginInfo;
            }
            else
            {
                // When no auditor was set through the Auditor property, the logged-in user becomes
                // the auditor.
                if (m_Auditor == null || m_Auditor.AuditorId == null || m_Auditor.AuditorId.Length == 0)
                {
                    m_Auditor = new AuditorContext();
                    m_Auditor.AuditorId = m_curLoginInfo.UserId;
                    m_Auditor.AuditorName = m_curLoginInfo.UserName;
                    m_curLoginInfo.Auditor = m_Auditor;
                }
                else
                    m_curLoginInfo.Auditor = m_Auditor;
                userInfo = m_curLoginInfo;
            }
            return userInfo;
        }
        public SubSystemDataHead GetSubLoginInfo(string SubId)
        {
            if (Cryptography.m_userToken == null || Cryptography.m_userToken.Length == 0)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NotCompleteLogin");
                m_ResourceId = "U8.AA.LoginBO.NotCompleteLogin";
                m_ResArg = string.Empty;
                return null;
            }

            // An id that never went through SubLogin throws KeyNotFoundException here; GetTaskID
            // swallows that case instead.
            return m_SubInfosCollection[SubId];
        }
        /// <summary>
        /// 获取登录信息。
        /// </summary>
        /// <param name="UserToken">通行证。</param>
        /// <returns>登录信息。</returns>
        public UserData GetLoginInfo(string UserToken)
        {
            // Resolves any token, not only this instance's, to user data. Errors are recorded in
            // the error triple and logged, and null is returned instead of throwing.
            if (UserToken == null || UserToken.Length == 0)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NotCompleteLogin");
                m_ResourceId = "U8.AA.LoginBO.NotCompleteLogin";
                m_ResArg = string.Empty;
                LogService.WriteError(m_ErrDescript);
                return null;
            }

            UserData userInfo = null;
            try
            {
                // Writes to the debug output only; it has no effect on the result.
                Debug.WriteLine("appserver:" + Cryptography.LoginInfo.AppServer);
                userInfo = InternalGetConfigFromMem(UserToken);
                if (userInfo == null || userInfo.UserId == null || userInfo.UserId.Length == 0)
                {
                    m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.TimeoutLogin");
                    m_ResourceId = "U8.AA.LoginBO.TimeoutLogin";
                    m_ResArg = string.Empty;
                    LogService.WriteError(m_ErrDescript);
                    return null;
                }
            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                return null;
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                return null;
            }
            return userInfo;
        }

        private UserData InternalGetConfigFromMem(string UserToken)
        {
            UserData userInfo = null;
            // A token equal to this instance's returns the cached login without a server call. The
            // comparison is against m_userToken, which carries the extra AppServerName element, so
            // the published Cryptography copy does not match it.
            if (m_userToken == UserToken)
            {
                userInfo = m_curLoginInfo;
                LogService.WriteInfo("m_userToken == UserToken");
            }
            else
            {
                string uuid = string.Empty;
                // The server address and uuid are parsed from the token itself, so the lookup goes
                // to the server that issued it.
                m_AppServer = CommonFunction.GetAppServerFromToken(UserToken, ref uuid);
                LogService.WriteInfo("m_userToken != UserToken appserver" + m_AppServer);
                BeforeCallLoginBO();

                CommonParameters Parameters = new CommonParameters();
                Parameters.Para1 = UserToken;
                Parameters.Para2 = false;
                // The server puts the encrypted user data XML into the uuid field of the UserData
                // returned in Para3.
                CommonFunction.CallCreditIdentity().BFDispatch("GetConfigFromMem", null, ref Parameters);
                string UserDataXML = ((UserData)Parameters.Para3).uuid;
                LogService.WriteInfo("UserDataXML" + UserDataXML);
                // The key comes from whatever Para1 holds after the dispatch, and the uuid parsed
                // from the token is passed as the third argument. An empty reply leaves the result
                // null, which callers report as a timed-out login.
                if (UserDataXML != null && UserDataXML.Length != 0)
                    userInfo = DecryptUserData(Parameters.Para1, UserDataXML, uuid);
            }
            return userInfo;
        }

        private UserData DecryptUserData(string uuid, string encryptUserData)
        {
            return DecryptUserData(uuid, encryptUserData, null);
        }

        /// <summary>
        /// Rebuilds UserData from the first Entry element of the XML. Each attribute is decrypted
        /// with a TripleDES key and IV derived from uuid. The boolean and integer fields are
        /// parsed, so a missing or malformed value throws. The result's uuid is set to the key
        /// uuid.
        /// </summary>
        private UserData DecryptUserData(string uuid, string encryptUserData, string auditData)
        {
            UserData userInfo = null;
            if (encryptUserData.Length != 0)
            {
                byte[] iv = null;
                byte[] key = null;
                SymmetricCryptography gSymmetric = new selsaro.VariousTech.securityAndCreditIdentity.SymmetricCryptography(SymmetricProvider.TripleDES);
                // Derived the same way as in SendSymmetricKey, so data encrypted under a token id
                // decrypts only with that same id.
                CommonAPI.GenerateKey(uuid, ref key, ref iv, SymmetricProvider.TripleDES);
                gSymmetric.Key = key;
                gSymmetric.IV = iv;
                StringReader reader = new StringReader(encryptUserData);
                XmlTextReader xtr = CustomTypeAlias.CreateXmlReader(reader);

                userInfo = new UserData();
                while (xtr.Read())
                {
                    if (xtr.NodeType == XmlNodeType.Element && xtr.LocalName == "Entry")
                    {
                        userInfo.UserId = gSymmetric.DecryptString(xtr.GetAttribute("user"));
                        userInfo.Password = gSymmetric.DecryptString(xtr.GetAttribute("data"));
                        userInfo.AccID = gSymmetric.DecryptString(xtr.GetAttribute("accid"));
                        userInfo.AppServer = gSymmetric.DecryptString(xtr.GetAttribute("appserver"));
                        userInfo.cSubID = gSymmetric.DecryptString(xtr.GetAttribute("subid"));
                        userInfo.iYear = gSymmetric.DecryptString(xtr.GetAttribute("iyear"));
                        userInfo.ConnString = gSymmetric.DecryptString(xtr.GetAttribute("connstring"));
                        userInfo.operDate = gSymmetric.DecryptString(xtr.GetAttribute("operdate"));
                        userInfo.DataSource = gSymmetric.DecryptString(xtr.GetAttribute("datasource"));
                        userInfo.LanguageID = gSymmetric.DecryptString(xtr.GetAttribute("languageid"));
                        userInfo.WorkStationSerial = gSymmetric.DecryptString(xtr.GetAttribute("workstationserial"));
                        userInfo.RightServer = gSymmetric.DecryptString(xtr.GetAttribute("rightserver"));
                        userInfo.IsCompanyVer = bool.Parse(gSymmetric.DecryptString(xtr.GetAttribute("iscompanyver")));
                        // Secondary connection strings and protocol ports arrive as serialized
                        // hashtables inside the encrypted attributes.
                        userInfo.SecondConnString = (Hashtable)CustomXmlSerializer.Deserialize(gSymmetric.DecryptString(xtr.GetAttribute("secondconnstring")), "Hashtable");
                        userInfo.EmployeeId = gSymmetric.DecryptString(xtr.GetAttribute("employeeid"));
                        userInfo.IsAdmin = bool.Parse(gSymmetric.DecryptString(xtr.GetAttribute("isadmin")));
                        userInfo.UserName = gSymmetric.DecryptString(xtr.GetAttribute("username"));
                        userInfo.AccName = gSymmetric.DecryptString(xtr.GetAttribute("accname"));
                        userInfo.EntTypeID = gSymmetric.DecryptString(xtr.GetAttribute("enttypeid"));
                        userInfo.iMonth = int.Parse(gSymmetric.DecryptString(xtr.GetAttribute("imonth")));
                        userInfo.AppServerSerial = gSymmetric.DecryptString(xtr.GetAttribute("appServerserial"));
                        userInfo.Roles = gSymmetric.DecryptString(xtr.GetAttribute("roles"));
                        userInfo.ProtocolPort = (Hashtable)CustomXmlSerializer.Deserialize(gSymmetric.DecryptString(xtr.GetAttribute("protocolport")), "protocolport");
                        userInfo.BarCode = gSymmetric.DecryptString(xtr.GetAttribute("barcode"));
                        userInfo.Customer = gSymmetric.DecryptString(xtr.GetAttribute("customer"));
                        userInfo.AuthenMode = int.Parse(gSymmetric.DecryptString(xtr.GetAttribute("authenmode")));
                        userInfo.AuthenExtraInfo = gSymmetric.DecryptString(xtr.GetAttribute("authenextrainfo"));
                        userInfo.IndustryType = gSymmetric.DecryptString(xtr.GetAttribute("industrytype"));
                        userInfo.isSendIM = bool.Parse(gSymmetric.DecryptString(xtr.GetAttribute("issendim")));
                        userInfo.iBeginYear = gSymmetric.DecryptString(xtr.GetAttribute("ibeginyear"));
                        userInfo.AIOServer = gSymmetric.DecryptString(xtr.GetAttribute("aiosrv"));
                        // Without audit data the user is recorded as their own auditor; otherwise
                        // the decrypted audit XML supplies the auditor.
                        if (auditData == null || auditData.Length == 0)
                        {
                            //不是协同方式登录，默认用户就是审核者信息
                            AuditorContext auditorInfo = new AuditorContext();
                            auditorInfo.AuditorId = userInfo.UserId;
                            auditorInfo.AuditorName = userInfo.UserName;
                            userInfo.Auditor = auditorInfo;
                        }
                        else
                            userInfo.Auditor = (AuditorContext)CustomXmlSerializer.Deserialize(gSymmetric.DecryptString(auditData), "AuditorContext");
                        // Only the first Entry element is read.
                        break;
                    }
                }
                xtr.Close();
                reader.Close();
            }
            userInfo.uuid = uuid;
            return userInfo;
        }

        /// <summary>
        /// Has no body; callers still pair it with CloseContext, usually in a finally block.
        /// </summary>
        private void OpenContext()
        {
        }

        private void CloseContext()
        {
        }

        /// <summary>
        /// Reads the settings saved by SaveConfig2File for this sub-system from isolated storage,
        /// as one key=value per line. Lines without "=" and unknown keys are skipped. The split is
        /// at the first "=", so "user=a=b" gives the user id "a=b". Any failure is logged and a
        /// partly or wholly empty UserData is returned.
        /// </summary>
        private UserData GetConfigFromFile()
        {
            UserData info = new UserData();
            string path = "selsaroLoginInfo";
            // The storage entry name depends on m_SubId, so each sub-system, including any "@dll"
            // suffix, has its own saved settings.
            path += m_SubId;
            try
            {
                MemoryStream ms = new MemoryStream();
                IsolatedStorageManage.ReadStream(ms, path);
                StreamReader reader = new StreamReader(ms);
                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    int i = line.IndexOf("=");
                    if (i == -1)
                        continue;
                    switch (line.Substring(0, i))
                    {
                        case "user":
                            info.UserId = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "appserver":
                            info.AppServer = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "datasource":
                            info.DataSource = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "languageid":
                            info.LanguageID = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "accname":
                            info.AccName = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "indtype":
                            info.IndustryType = line.Substring(i + 1, line.Length - i - 1);
                            break;
                        case "operdate":
                            info.operDate = line.Substring(i + 1, line.Length - i - 1);
                            break;
                    }
                }
                ms.Close();
                reader.Close();
            }
            catch (Exception e)
            {
                LogService.WriteError("error：" + e.Message + "\n" + e.StackTrace + "\n");
            }
            return info;
        }

        /// <summary>
        /// Writes the seven key=value lines that GetConfigFromFile parses back. Write errors are
        /// swallowed, so login continues even if the settings cannot be saved.
        /// </summary>
        private void SaveConfig2File(UserData data)
        {
            MemoryStream ms = null;
            StreamWriter sw = null;
            try
            {
                string path = "selsaroLoginInfo";
                path += m_SubId;
                ms = new MemoryStream();
                sw = new StreamWriter(ms);
                sw.WriteLine("user=" + data.UserId);
                sw.WriteLine("appserver=" + data.AppServer);
                sw.WriteLine("datasource=" + data.DataSource);
                sw.WriteLine("languageid=" + data.LanguageID);
                sw.WriteLine("accname=" + data.AccName);
                sw.WriteLine("indtype=" + data.IndustryType);
                sw.WriteLine("operdate=" + data.operDate);
                sw.Flush();
                // The stream is rewound so SaveStream reads the text from the start.
                ms.Position = 0;
                IsolatedStorageManage.SaveStream(ms, path);
            }
            catch { }
            finally
            {
                sw.Close();
                ms.Close();
            }  
        }

        /// <summary>
        /// Returns the task id from SubLogin. An unknown or null entry, or a dictionary that does
        /// not exist yet, gives an empty string instead of an exception.
        /// </summary>
        public string GetTaskID(string SubID)
        {
            string res = string.Empty;
            try
            {
                res = m_SubInfosCollection[SubID].TaskID;
            }
            catch { }
            return res;
        }

        /// <summary>
        /// Default workstation serial: the system's workstation GUID with a fixed suffix from
        /// CommonFunction appended.
        /// </summary>
        private string GetSerial()
        {
            U8SystemInfo u8system = new U8SystemInfo();
            string WorkStationGUID = u8system.WorkStationGUID();
            WorkStationGUID += CommonFunction.SerialSuffix();
            return WorkStationGUID;
        }

        private string GetAppServerName()
        {
            U8SystemInfo u8system = new U8SystemInfo();
            return u8system.GetAppServerName();
        }

        /// <summary>
        /// Default name sent to the server when the caller set none through WorkStationName.
        /// </summary>
        private string GetWorkStationName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Lists every data source on the server without filtering by user.
        /// </summary>
        public string GetDataSource(string AppServerName)
        {
            return InternalGetDataSource(AppServerName, null, null,null);
        }

        /// <summary>
        /// UserId may be plain text or XML with a logininfo element carrying userid, password and
        /// languageid attributes. With a password, the list is fetched through the encrypted
        /// GetDataSource dispatch. Without one, it is filtered by user only. Parse errors are
        /// swallowed, and if no logininfo element is found the whole argument is used as the user
        /// id.
        /// </summary>
        public string GetDataSource(string AppServerName, string UserId)
        {
            String userID = null, pwd = null, languageid = null;
            XmlTextReader reader = CustomTypeAlias.CreateXmlReader(new StringReader(UserId));

            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "logininfo")
                    {
                        userID = reader.GetAttribute("userid");
                        pwd = reader.GetAttribute("password");
                        languageid = reader.GetAttribute("languageid");
                        break;
                    }
                }
            }
            catch{}

            if (userID == null)
            {
                userID = UserId;
            }

            return InternalGetDataSource(AppServerName, userID, pwd, languageid);

        }
        

        /// <summary>
        /// Fetches the data sources in one of three modes. With no user, it lists all of them. With
        /// a user and no password, it filters by user. With both, it sends encrypted credentials.
        /// The list is returned as XML, one DataSource element per entry with its code, name and
        /// firstLogin attributes. Failures set the error triple and are rethrown as plain
        /// exceptions.
        /// </summary>
        private string InternalGetDataSource(string AppServerName,string UserId,string Pwd,string LanguageId)
        {
            string tmpAppServer = string.Empty;
            String dsString = string.Empty;
            if (AppServerName == null || AppServerName.Length == 0)
            {
                tmpAppServer = GetAppServerName();
            }
            else
            {
                tmpAppServer = AppServerName;
            }
            // Replaces the shared LoginInfo with one holding only the server, so calling this
            // after login discards the published user data there.
            Cryptography.LoginInfo = new UserData();
            Cryptography.LoginInfo.AppServer = tmpAppServer;
            CommonFunction.ClearCreditIdentity();
            List<object> dsList = null;
            try
            {
                OpenContext();
                if (UserId == null)
                {
                    dsList = CommonFunction.CallCreditIdentity().GetDataSource(true);
                }
                else if (Pwd == null)
                {
                    dsList = CommonFunction.CallCreditIdentity().GetDataSource(true,UserId);
                }
                else
                {
                    // Encrypting the password needs a key; one is created only when none exists,
                    // so an existing session key is reused.
                    if (m_TokenID == null || m_TokenID.Length == 0 || symm == null)
                    {
                        SendSymmetricKey();
                    }
                    CommonParameters Parameters = new CommonParameters();
                    CryptographEventArgs args = new CryptographEventArgs();
                    Parameters.Para2 = true;

                    UserData userData = new UserData();
                    userData.UserId = UserId;
                    args.SrcValue = Pwd;
                    // Reuses the login form's encryption hook so the password and uuid match the
                    // current key.
                    OnEncryptString(this, args);
                    userData.Password = args.DesValue;
                    userData.LanguageID = LanguageId;
                    userData.uuid = args.uuid;
                    userData.WorkStationSerial = m_WorkStationSerial;

                    CommonFunction.CallCreditIdentity().BFDispatch("GetDataSource", userData, ref Parameters);
                    dsList = (List<object>)Parameters.Para3;
                }
                CloseContext();

            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError("读取数据源出错：" + cErr.Message + "\n" + cErr.StackTrace + "\n");
                CloseContext();
                throw new Exception(m_ErrDescript);
            }
            catch (Exception e)
            {
                Object[] objs = { e.GetType().ToString() };
                // Unexpected errors are reported as an unknown-data-source message formatted with
                // the exception's type name.
                m_ErrDescript = CommonFunction.CallU8ResService().GetResFormatString("U8.AA.LoginBO.UnknownDataSource", objs);
                m_ResourceId = string.Empty;
                LogService.WriteError(m_ErrDescript + "\n" + e.Message + "\n" + e.StackTrace + "\n");
                CloseContext();
                throw new Exception(m_ErrDescript);
            }

            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = CustomTypeAlias.CreateXmlWriter(sw);
            xtw.WriteStartElement("selsaro");
            xtw.WriteStartElement("data");
            // A null list still yields the two wrapper elements with no DataSource children.
            if (dsList != null)
            {
                IEnumerator iter = dsList.GetEnumerator();
                while (iter.MoveNext())
                {
                    xtw.WriteStartElement("DataSource");
                    xtw.WriteAttributeString("code", ((DataSourceContext)iter.Current).PhysicsName);
                    xtw.WriteAttributeString("name", ((DataSourceContext)iter.Current).LogicalName);
                    xtw.WriteAttributeString("firstLogin", ((DataSourceContext)iter.Current).UserInfoEx.FirstLogin.ToString());
                    xtw.WriteEndElement();
                }
            }
            xtw.WriteEndElement();
            xtw.WriteEndElement();
            xtw.Close();

            dsString = sw.ToString();
            sw.Close();
            return dsString;
        }


        #region 取默认连接信息
        /// <summary>
        /// Expects tab-separated text: server, check value, and optionally a locale. An empty
        /// string is returned when the field count is not 2 or 3 or the check value does not match
        /// GenerateKeyEx. An empty server falls back to the default, and a missing locale uses the
        /// default UI culture. Service errors are rethrown with the resource text prefixed.
        /// </summary>
        public string GetDefaultConnstring(string AppServerName)
        {
            string tmpAppServer = string.Empty;
            String DefaultConnString = string.Empty;

            string[] atts;
            string locale;
            atts = AppServerName.Split('\t');
            locale = string.Empty;
            if (atts.Length != 2 && atts.Length != 3) //atts.Length == 3 in office 
                return DefaultConnString;
            if (atts[1] != CommonFunction.GenerateKeyEx().ToString())
                return DefaultConnString;
            if (atts[0] == null || atts[0].Length == 0)
            {
                tmpAppServer = GetAppServerName();
            }
            else
            {
                tmpAppServer = atts[0];
            }
            if (atts.Length == 2)
            {
                locale = selsaro.VariousTech.securityAndCreditIdentity.U8CultureInfoX.GetDefaultUICulture();
            }
            else
            {
                locale = atts[2];
            }

            Cryptography.LoginInfo = new UserData();
            Cryptography.LoginInfo.AppServer = tmpAppServer;
            CommonFunction.ClearCreditIdentity();
            try
            {
                DefaultConnString = CommonFunction.CallCreditIdentity().GetDefaultConnstring(locale);

            }
            catch (Exception e)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.UnknownDataSource2") + e.Message;
                m_ResourceId = "U8.AA.LoginBO.UnknownDataSource2";
                m_ResArg = string.Empty;
                throw new Exception(m_ErrDescript);
            }
            return DefaultConnString;
        }
        #endregion

        /// <summary>
        /// Adds or updates one attribute on a child of the root element. The XML must be
        /// well-formed with a root named as in the selection path; otherwise no existing node is
        /// found and a new child is appended. An existing element must already carry the attribute,
        /// because it is updated through the attribute indexer.
        /// </summary>
        private string InsertElementToXML(string xml, string EleName, string AttrName, string AttrValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);

            XmlNode node = xmlDoc.SelectSingleNode("selsaro/" + EleName);
            if (node == null)
            {
                XmlElement newele = xmlDoc.CreateElement(EleName);
                newele.SetAttribute(AttrName, AttrValue);
                xmlDoc.DocumentElement.AppendChild(newele);
            }
            else
            {
                node.Attributes[AttrName].Value = AttrValue;
            }
            return xmlDoc.OuterXml;
        }
        /// <summary>
        /// 判断子系统是否是否是演示账套
        /// </summary>
        /// <param name="UserToken"></param>
        /// <param name="SubID"></param>
        /// <returns></returns>
        public bool IsDemoToSubSystem(String UserToken, String SubID)
        {
            bool IsDemo = true;
            try
            {
                if (Cryptography.LoginInfo.AppServer == null || Cryptography.LoginInfo.AppServer.Length == 0)
                {
                    Cryptography.LoginInfo.AppServer = CommonFunction.GetAppServerFromToken(UserToken);
                }
                IsDemo = CommonFunction.CallCreditIdentity().IsDemoToSubSystem(UserToken, SubID);
            }
            catch (Exception e)
            {
                IsDemo = true;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }

            return IsDemo;
        }


        /// <summary>
        /// 查询用户在指定子系统在此会话周期内的最后连接字符串（Obsolete）。
        /// </summary>
        /// <param name="UserToken">通行证。</param>
        /// <param name="SubID">子系统ID。</param>
        /// <returns>包含上次用户应用连接信息的字符串。</returns>
        public string getAppConnstring(string UserToken, string SubID)
        {
            // Always throws, whatever the arguments.
            throw new Exception("The getAppConnstring method is obsolete.Please Stop to use it. ");
        }

        /// <summary>
        /// 查询登录用户在某一子系统中的下级子系统的授权信息。
        /// </summary>
        /// <param name="UserToken">通行证。</param>
        /// <param name="AuthId">父级子系统编码。</param>
        /// <param name="IsAdmin">是否是管理员。</param>
        /// <param name="SubID">子系统编码。</param>
        /// <returns>用户在下级子系统中的授权信息。</returns>
        public string GetEndSubAuthsWithAuthID(String UserToken, String AuthId, bool IsAdmin, String SubID)
        {
            // Server errors are logged, stored in the error triple and rethrown as plain
            // exceptions carrying only the message.
            BeforeCallLoginBO();
            string res;
            try
            {
                res = CommonFunction.CallCreditIdentity().GetEndSubAuthsWithAuthID(UserToken, AuthId, IsAdmin, SubID);
            }
            catch (CustomError cErr)
            {
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                throw new Exception(m_ErrDescript);
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                throw new Exception(m_ErrDescript);
            }

            return res;
        }
        /// <summary>
        /// 获取最后执行操作过程中的错误资源ID和参数。
        /// </summary>
        /// <returns>错误资源ID和参数。</returns>
        public ResServiceHead GetLastErrorResID()
        {
            // Returns null when the last error had no resource id. The same object is reused, so a
            // result kept from an earlier call changes on the next call.
            if (m_ResourceId != null && m_ResourceId.Length != 0)
            {
                if (m_ErrorRes == null)
                    m_ErrorRes = new ResServiceHead();
                m_ErrorRes.ResId = m_ResourceId;
                m_ErrorRes.ResArg = m_ResArg;
            }
            else
            {
                m_ErrorRes = null;
            }
            return m_ErrorRes;
        }
        /// <summary>
        /// 获取文件服务器信息。
        /// </summary>
        /// <param name="UserToken">通行证。</param>
        /// <param name="isWeb"></param>
        /// <returns>文件服务器信息。</returns>
        public string GetFileServerInfo(string UserToken, Boolean isWeb)
        {
            String FileServerInfo = string.Empty;

            // Para3 comes back as encrypted bytes, which are decrypted with a provider built from
            // the caller's token and read as UTF-8 text. This call does not run BeforeCallLoginBO.
            try
            {
                CommonParameters oParam = new CommonParameters();
                oParam.Para1 = UserToken;
                CommonFunction.CallCreditIdentity().BFDispatch("getfileserverinfo", null, ref oParam);
                byte[] FileInfo = new CryptographyInstance(UserToken).DecryptString((byte[])oParam.Para3);
                FileServerInfo = System.Text.Encoding.UTF8.GetString(FileInfo, 0, FileInfo.Length);

            }
            catch (CustomError cErr)
            {
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                throw new Exception(m_ErrDescript);
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                throw new Exception(m_ErrDescript);
            }
            return FileServerInfo;
        }
        /// <summary>
        /// 获取数据库服务器信息。
        /// </summary>
        /// <param name="connString">数据库连接字符串。</param>
        /// <returns>数据库服务器信息。</returns>
        public IDBServerInfo GetDBServerInfo(string connString)
        {
            // Parses a connection string that uses exactly these lower-case keys in this order.
            // For example, "data source=S1;user id=u1;password=p1;initial catalog=DB;Connect
            // Timeout=30" gives server S1, database DB, timeout 30 (no ";" after it, so the rest
            // of the string is read), UseTrusted false, user u1 and password p1.
            int idxStart,idxEnd;
            IDBServerInfo dbInfo = new DBServerInfo();
            idxStart = connString.IndexOf("data source=");
            idxEnd = connString.IndexOf(";", idxStart);
            dbInfo.ServerName = connString.Substring(idxStart + 12, idxEnd - idxStart - 12);
            idxStart = connString.IndexOf("initial catalog=", idxEnd);
            // The database name ends where ";Connect Timeout" begins, and the timeout value starts
            // 17 characters later, after ";Connect Timeout=".
            idxEnd = connString.IndexOf(";Connect Timeout", idxStart);
            dbInfo.DataBaseName = connString.Substring(idxStart + 16, idxEnd - idxStart - 16);
            idxStart = idxEnd;
            idxEnd = connString.IndexOf(";", idxStart + 1);
            if (idxEnd < 0)
                dbInfo.ConnectTimeout = Convert.ToInt16(connString.Substring(idxStart + 17));
            else
                dbInfo.ConnectTimeout = Convert.ToInt16(connString.Substring(idxStart + 17, idxEnd - idxStart - 17));

            // Integrated security is recognized only as this exact sequence before initial
            // catalog.
            idxStart = connString.IndexOf(";integrated security=SSPI;initial catalog=");
            if (idxStart >= 0)
            {
                dbInfo.UseTrusted = true;
            }
            else
            {
                dbInfo.UseTrusted = false;
                idxStart = connString.IndexOf(";user id=");
                idxEnd = connString.IndexOf(";password=");
                dbInfo.UserName = connString.Substring(idxStart + 9, idxEnd - idxStart - 9);
                idxStart = idxEnd;
                idxEnd = connString.IndexOf(";initial catalog=", idxEnd);
                dbInfo.Password = connString.Substring(idxStart + 10,idxEnd - idxStart - 10);
                // A password wrapped in double quotes is stored without them, so a value such as
                // "a;b" in quotes keeps its inner text.
                if (dbInfo.Password.Length > 0 && dbInfo.Password.StartsWith("\"") && dbInfo.Password.EndsWith("\""))
                {
                    //it's userdefined password
                    dbInfo.Password = dbInfo.Password.Substring(1,dbInfo.Password.Length - 2);
                }
            }
            return dbInfo;
        }
        /// <summary>
        /// 清空应用服务器上的登录缓存。
        /// </summary>
        /// <param name="key">缓存关键字。</param>
        public void ClearAppServerCache(String key)
        {
            // Clears a server-side cache entry by key. Failures are only logged.
            try
            {
                OpenContext();
                BeforeCallLoginBO();
                CommonParameters Parameters = new CommonParameters();
                Parameters.Para1 = key;
                CommonFunction.CallCreditIdentity().BFDispatch("clearserverCache", null, ref Parameters);
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }
            finally
            {
                CloseContext();
            }
        }

        /// <summary>
        /// 踢掉已登录的工作站。
        /// </summary>
        /// <param name="TaskId">TaskID。</param>
        /// <param name="SubId">子系统ID。</param>
        /// <param name="uuid">密钥通行证。</param>
        /// <param name="WorkStationSerial">当前工作站序列号。</param>
        public void KickOutWorkStation(String TaskId, String SubId, String uuid, String WorkStationSerial)
        {
            // Needs a completed login, because the right server comes from m_curLoginInfo. Without
            // one, or on any server error, the exception is logged and swallowed.
            try
            {
                OpenContext();
                BeforeCallLoginBO();
                CommonParameters Parameters = new CommonParameters();
                Parameters.Para1 = TaskId;
                UserData userInfo = new UserData();
                userInfo.RightServer = m_curLoginInfo.RightServer;
                userInfo.cSubID = SubId;
                userInfo.uuid = uuid;
                userInfo.WorkStationSerial = WorkStationSerial;
                CommonFunction.CallCreditIdentity().BFDispatch("kickoutworkstation", userInfo, ref Parameters);
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }
            finally
            {
                CloseContext();
            }
        }

        /// <summary>
        /// Returns the server's Para2 flag, true before the call, and false whenever the call
        /// throws.
        /// </summary>
        public bool GetAppServerState(string uuid)
        {
            bool res = true;
            try
            {
                OpenContext();
                BeforeCallLoginBO();
                CommonParameters oParam = new CommonParameters();
                UserData userInfo = new UserData();
                userInfo.uuid = uuid;
                CommonFunction.CallCreditIdentity().BFDispatch("getkeymanagestate", userInfo, ref oParam);
                res = oParam.Para2;
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                res = false;
            }
            finally
            {
                CloseContext();
            }
            return res;
        }

        /// <summary>
        /// 修改用户密码。
        /// </summary>
        /// <param name="NewPassword">新密码。</param>
        public void ModifyUserPassword(string NewPassword)
        {
            // Requires a completed login with a key, since both the token check and symm are
            // needed. The password is sent encrypted, with the uuid and culture of the current
            // login. Errors are stored and rethrown as plain exceptions.
            BeforeCallLoginBO();

            if (m_userToken == null || m_userToken.Length == 0)
            {
                m_ErrDescript = CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.NotCompleteLogin");
                m_ResourceId = "U8.AA.LoginBO.NotCompleteLogin";
                m_ResArg = string.Empty;
                throw new Exception(m_ErrDescript);
            }

            try
            {
                CommonParameters oParam = new CommonParameters();
                oParam.Para1 = symm.EncryptString(NewPassword);
                UserData userInfo = new UserData();
                userInfo.uuid = m_curLoginInfo.uuid;
                userInfo.LanguageID = m_curLoginInfo.LanguageID;
                CommonFunction.CallCreditIdentity().BFDispatch("modifyuserpassword", userInfo, ref oParam);
            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.Message + "\n" + cErr.StackTrace + "\n");
                throw new Exception(m_ErrDescript);
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.Message + "\n" + e.StackTrace + "\n");
                throw new Exception(m_ErrDescript);
            }
        }

        /// <summary>
        /// Re-points the shared server only when m_AppServer is set and differs from it. Dropping
        /// the cached credit identity afterwards makes the next call use the new address. An empty
        /// m_AppServer leaves the shared value unchanged.
        /// </summary>
        private void BeforeCallLoginBO()
        {
            if (m_AppServer != null && m_AppServer.Length != 0 && m_AppServer != Cryptography.LoginInfo.AppServer) //Office通过AppServer跳转到U8
            {
                Cryptography.LoginInfo.AppServer = m_AppServer;
                CommonFunction.ClearCreditIdentity();
            }  
        }

        /// <summary>
        /// Stops or restarts both watchers; every error is logged and swallowed.
        /// </summary>
        private void SetTimerState(bool isStop)
        {
            try
            {
                LogService.WriteInfo("SetTimerState " + isStop);
                if(PeriodConnecting!=null)
                {
                    if (isStop)
                    {
                        PeriodConnecting.StopTimer();
                    }
                    else
                    {
                        PeriodConnecting.StartTimer();
                    }
                }
                if (isStop)
                {
                    // Without an instance watcher, a static stop is used, which covers a watcher
                    // started by another instance.
                    if (rightConnecting == null)
                        ConnectingRightServer.StaticStopTimer();
                    else
                    {
                        rightConnecting.StopTimer();
                    }
                }
                else
                {
                    // A fresh instance restored by SetProcessVariate has no watcher, so one is
                    // built from the user data looked up by the shared token.
                    if (rightConnecting == null&& Cryptography.m_userToken!=null&& Cryptography.m_userToken.Length!=0)
                    {
                        rightConnecting = new ConnectingRightServer(GetLoginInfo(Cryptography.m_userToken));
                    }
                    if (rightConnecting != null)
                    {
                        // The right-server watcher is restarted only while this instance has
                        // registered sub-systems.
                        if((m_SubInfosCollection != null && m_SubInfosCollection.Count>0))
                        {
                            rightConnecting.StartTimer();
                            LogService.WriteInfo("rightConnecting.StartTimer()");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.WriteError(e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Answers from the per-token cache when possible. The key is uuid plus SubId, for example
        /// "abc" and "GL" give "abcGL". Only successful lookups are cached. Any failure counts as
        /// demo and also records the error. Type 1 sets the Para2 flag sent to the server.
        /// </summary>
        public bool IsDemoToSubSystem(String UserToken,String SubId, int Type)
        {
            bool IsDemo = true;
            try
            {
                if (m_SubInfosExCollection == null) m_SubInfosExCollection = new Dictionary<string, SubSystemDataHead>();
                string uuid = string.Empty;
                // The server and uuid are read from the token's SignedToken element, id attribute,
                // and m_AppServer is overwritten so BeforeCallLoginBO targets that server.
                m_AppServer = CommonFunction.GetAppServerFromToken(UserToken, "SignedToken", "id", ref uuid);
                SubSystemDataHead subInfo = m_SubInfosExCollection.ContainsKey(uuid + SubId) ? m_SubInfosExCollection[uuid + SubId] : null;
                if (subInfo == null)
                {
                    CommonParameters Parameters = new CommonParameters();
                    Parameters.Para2 =Type == 1;
                    Parameters.Para3 = SubId;
                    UserData cData = new UserData();
                    cData.uuid = uuid;
                    LogService.WriteInfo("begin IsInDemoPeriod");
                    BeforeCallLoginBO();
                    CommonFunction.CallCreditIdentity().BFDispatch("IsInDemoPeriod", cData, ref Parameters);
                    LogService.WriteInfo("end IsInDemoPeriod");
                    subInfo = (SubSystemDataHead)Parameters.Para3;
                    m_SubInfosExCollection[uuid + SubId] = subInfo;
                }
                IsDemo = subInfo.IsDemo;
            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
                IsDemo = true;
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                IsDemo = true;
            }
            LogService.WriteInfo("end IsInDemoPeriod." + IsDemo);

            return IsDemo;
        }


        /// <summary>
        /// Created once for the type and shared by every instance.
        /// </summary>
        static AssemblyLoader assembly = new AssemblyLoader();

        public void ValidateSignedData(UserData userInfo, string pin)
        {
            InternalValidateSignedData(userInfo, pin);
        }

        /// <summary>
        /// Only certificate logins are checked; other authentication modes return without doing
        /// anything. The certificate client signs with the PIN and extra authentication data. On
        /// success the signature goes to the server. Every other result is mapped to a resource id
        /// and thrown as a CustomError whose message ends with the raw result.
        /// </summary>
        internal void InternalValidateSignedData(UserData userInfo, string pin)
        {
            if (userInfo.AuthenMode == (int)AuthenticationMode.CAAuthen)
            {
                selsaro.VariousTech.security.CommonLib.IdentityCertificateCreator icc = new selsaro.VariousTech.security.CommonLib.IdentityCertificateCreator();
                UFIDA.U8.Framework.LoginPlugInterface.ICertCAIdentityClient certClient = (UFIDA.U8.Framework.LoginPlugInterface.ICertCAIdentityClient)icc.CreateInstance(selsaro.VariousTech.securityAndCreditIdentity.AuthenticationMode.CAAuthen, false);

                UFIDA.U8.Framework.LoginPlugInterface.SignedDataContext signedData = new UFIDA.U8.Framework.LoginPlugInterface.SignedDataContext();

                LogService.WriteInfo("begin GetSignedData");
                UFIDA.U8.Framework.LoginPlugInterface.SignDataResult result = certClient.GetSignedData(userInfo.UserId, pin, userInfo.AuthenExtraInfo, ref signedData);
                LogService.WriteInfo("end GetSignedData");
                string resid = string.Empty;
                switch (result)
                {
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.Success:
                        ValidateSignedData(userInfo, signedData);
                        break;
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.CAUserNotExist:
                        resid = "U8.AA.LoginBO.CASignUserNotExist";
                        break;
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.CAUserPINWrong:
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.WrongPin:
                        resid = "U8.AA.LoginBO.CASignUserPinWrong";
                        break;
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.Error:
                        resid = "U8.AA.LoginBO.CASignErrorUnknown";
                        break;
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.CAUserPINNull:
                        resid = "U8.AA.LoginBO.CASignUserPINNull";
                        break;
                    case UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.CacheFileNotExist:
                        resid = "U8.AA.LoginBO.CASignFileNotExist";
                        break;
                    // Unlisted results get the same message as Error.
                    default:
                        resid = "U8.AA.LoginBO.CASignErrorUnknown";
                        break;
                }
                if (result != UFIDA.U8.Framework.LoginPlugInterface.SignDataResult.Success)
                {
                    throw new selsaro.VariousTech.securityAndCreditIdentity.CustomError(CommonFunction.CallU8ResService().GetResString(resid) + " id:" + result, resid);
                }
            }
        }

        /// <summary>
        /// Certificate logins only. An empty signature first makes the server delete the symmetric
        /// provider for this uuid, which ends that session's key, and then throws. Otherwise the
        /// user id and signed data go to the server, whose errors propagate to the caller.
        /// </summary>
        public void ValidateSignedData(UserData userInfo, UFIDA.U8.Framework.LoginPlugInterface.SignedDataContext signedData)
        {
            if (userInfo.AuthenMode == (int)AuthenticationMode.CAAuthen)
            {
                UserData tmpUd = new UserData();
                if (signedData.SignData == null || signedData.SignData.Length == 0)
                {
                    tmpUd.UserId = userInfo.UserId;
                    tmpUd.AuthenMode = userInfo.AuthenMode;
                    tmpUd.uuid = userInfo.uuid;
                    tmpUd.cSubID = userInfo.cSubID;
                    CommonParameters par = new CommonParameters();
                    CommonFunction.CallCreditIdentity().BFDispatch("deletesymmprovider", tmpUd, ref par);
                    throw new selsaro.VariousTech.securityAndCreditIdentity.CustomError("CA is not valid, reason is:SignData is null");
                }
                CommonParameters Parameters = new CommonParameters();
                Parameters.Para1 = userInfo.UserId;
                Parameters.Para3 = signedData;
                tmpUd.uuid = userInfo.uuid;
                LogService.WriteInfo("begin validatesigneddata");
                CommonFunction.CallCreditIdentity().BFDispatch("validatesigneddata", tmpUd, ref Parameters);
                LogService.WriteInfo("end validatesigneddata");
            }
        }

        /// <summary>
        /// Reuses the IsInDemoPeriod dispatch with this workstation's serial and no token id. The
        /// count is parsed from Para1, and 0 is returned after any failure, which is recorded in
        /// the error triple.
        /// </summary>
        public int GetSubLicenseSum(string AppServer, string SubId)
        {
            string tmpDataSource = string.Empty;
            int usageSum = 0;
            try
            {
                CommonParameters Parameters = new CommonParameters();
                Parameters.Para2 = false;
                Parameters.Para3 = SubId;

                UserData cData = new UserData();
                cData.WorkStationSerial = GetSerial();
                BeforeCallLoginBO();
                CommonFunction.CallCreditIdentity().BFDispatch("IsInDemoPeriod", cData, ref Parameters);

                usageSum = int.Parse(Parameters.Para1);

            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }
            return usageSum;
        }

        /// <summary>
        /// Reads the domain from the server's Para1. Failures are recorded and an empty string is
        /// returned.
        /// </summary>
        public string GetADDomain()
        {
            string domain = string.Empty;
            try
            {
                CommonParameters Parameters = new CommonParameters();
                BeforeCallLoginBO();
                CommonFunction.CallCreditIdentity().BFDispatch("getaddomain", null, ref Parameters);

                domain = Parameters.Para1;

            }
            catch (CustomError cErr)
            {
                m_ErrDescript = cErr.Message;
                m_ResourceId = cErr.ResourceID;
                m_ResArg = cErr.ResourceArg;
                LogService.WriteError(cErr.StackTrace + "\n" + cErr.Message);
            }
            catch (Exception e)
            {
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
            }
            return domain;
        }

        /// <summary>
        /// Does nothing without a completed login. Otherwise the PIN form is shown again after
        /// every result other than OK, so only a successful entry closes it.
        /// </summary>
        public void LockedScreen(IWin32Window owner)
        {
            if (m_curLoginInfo == null || m_curLoginInfo.UserId.Length == 0)
            {
                return;
            }
            FrmCAPin openLoginForm = new FrmCAPin(m_curLoginInfo);
            bool tag = false;
            while (!tag)
            {
                if (openLoginForm.ShowDialog(owner) == DialogResult.OK)
                {
                    tag = true;
                }
            }
            openLoginForm.Dispose();
        }
        /// <summary>
        /// Shown after a successful dialog login when the server reported an unregistered serial.
        /// </summary>
        private void ShowFormRegSerialNum(bool UnRegSerialNum)
        {
            if (UnRegSerialNum)
            {
                FrmRegSerialNum openRegSerialNumForm = new FrmRegSerialNum();
                openRegSerialNumForm.ShowDialog();
                openRegSerialNumForm.Dispose();
            }
        }

        /// <summary>
        /// Any error from the policy check is logged, stored and rethrown as a plain exception.
        /// </summary>
        public int GetPwdSecurityLevel(string PwdValue)
        {
            int level = 0;
            try
            {
                level = selsaro.VariousTech.securityAndCreditIdentity.SecurityPolicy.checkEffectiveBitSize(PwdValue);
            }
            catch (Exception e)
            {
                LogService.WriteError(e.StackTrace + "\n" + e.Message);
                m_ErrDescript = e.Message;
                m_ResourceId = string.Empty;
                throw new Exception(m_ErrDescript);
            }
            return level;
        }

        /// <summary>
        /// Passes the value to a new SecurityPolicy instance and returns its EnPassWord result as
        /// is.
        /// </summary>
        public string EnPassWord(string PwdValue)
        {
            selsaro.VariousTech.securityAndCreditIdentity.SecurityPolicy sps = new selsaro.VariousTech.securityAndCreditIdentity.SecurityPolicy();
            return sps.EnPassWord(PwdValue);
        }
        #endregion
    }
}
