/*
 * COM-visible contract for the login component: logging in with various argument sets, sub-system
 * login and logout, reading login data, connection strings and data sources, licences, password
 * checks, workstation handling and process variables. Several login and IsDemoToSubSystem
 * overloads share a name and differ only in their parameters.
 */
using System;
using System.Runtime.InteropServices;
using SelsaRo.U8.Framework.LoginContext;

namespace SelsaRo.U8.Framework.Login.UI
{
    /// <summary>
    /// The fixed Guid is this interface's COM identity; changing it breaks COM clients already
    /// bound to it. Because COM calls go through a vtable built in declaration order, adding,
    /// removing or reordering members also breaks existing clients, so new members belong at the
    /// end.
    /// </summary>
    [Guid("DCE50A71-5AEB-3B44-9E58-A1CBAA3974AF")]
    public interface _clsLogin
    {
        string ErrDescript { get; }

        bool IsCompanyVer { get; }

        /// <summary>
        /// Write-only, as are LanguageID and Auditor, so callers cannot read back what they set.
        /// </summary>
        string WorkStationName { set; }

        string userToken { get; set; }

        string dataSource { get; }

        void ShutDown();

        /// <summary>
        /// COM export gives overloaded methods such as login decorated names with numeric suffixes,
        /// in declaration order, so COM callers see distinct names for each overload.
        /// </summary>
        bool login(string pSubId, string UserId, string Pwd, string appServer, string operDate, string dataSource, string WorkStationSerial);

        bool login(string pSubId);

        bool login(string pSubId, string UserId, string Pwd);

        bool login();

        ProductContext SubLogin(string SubId);

        void SubLogout(string SubId);

        UserData GetLoginInfo();

        UserData GetLoginInfo(string UserToken);

        string GetTaskID(string SubID);

        string GetDataSource(string AppServerName);

        string GetDefaultConnstring(string AppServerName);

        bool IsDemoToSubSystem(string UserToken, string SubID);

        string getAppConnstring(string UserToken, string SubID);

        string LanguageID { set; }

        string GetEndSubAuthsWithAuthID(string UserToken, string AuthId, bool IsAdmin, string SubID);

        int GetPwdSecurityLevel(string PwdValue);

        string GetDataSource(string AppServerName, string UserId);

        ResServiceHead GetLastErrorResID();

        string EnPassWord(string PwdValue);

        string GetFileServerInfo(string UserToken, bool isWeb);

        selsaro.VariousTech.securityAndCreditIdentity.SubSystemDataHead GetSubLoginInfo(string SubId);

        IDBServerInfo GetDBServerInfo(string connString);

        _AuditorContext Auditor { set; }

        void ClearAppServerCache(string key);

        void KickOutWorkStation(string TaskId, string SubId, string uuid, string WorkStationSerial);

        bool GetAppServerState(string uuid);

        ProcessVariateHead GetProcessVariate();

        void SetProcessVariate(ProcessVariateHead ProcessVariate);

        bool login(string pSubId, string UserId, string Pwd, string appServer, string operDate, string dataSource, string WorkStationSerial, bool ChangePwd, string NewPassword, bool KickOutWorkStation);

        bool IsDemoToSubSystem(string UserToken, string SubId, int Type);

        int GetSubLicenseSum(string AppServer, string SubId);

        string GetADDomain();

        /// <summary>
        /// This overload adds ShowLoginForm to the seven-argument login, and the one above adds
        /// password change and workstation kick-out.
        /// </summary>
        bool login(string pSubId, string UserId, string Pwd, string appServer, string operDate, string dataSource, string WorkStationSerial, bool ShowLoginForm);
    }
}
