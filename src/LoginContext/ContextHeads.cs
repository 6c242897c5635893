using System;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace SelsaRo.U8.Framework.LoginContext
{
    #region Auditor
    /// <summary>
    /// The person who audits under a login. Without one set, it is the signed-in user.
    /// </summary>
    public interface _AuditorContext
    {
        string AuditorId { get; set; }

        string AuditorName { get; set; }
    }

    [Serializable]
    public class AuditorContext : _AuditorContext
    {
        public string AuditorId { get; set; }

        public string AuditorName { get; set; }
    }
    #endregion

    #region Sub-system context
    /// <summary>
    /// What SubLogin hands to a sub-system.
    /// </summary>
    [Serializable]
    public class ProductContext
    {
        public CalledContext calledContext;
    }

    [Serializable]
    public class CalledContext
    {
        public string token;
        public string subId;
        public string TaskID;
    }
    #endregion

    #region Errors
    /// <summary>
    /// Resource id and argument of the last error, as GetLastErrorResID reports them.
    /// </summary>
    [Serializable]
    public class ResServiceHead
    {
        public string ResId;
        public string ResArg;
    }
    #endregion

    #region Database server
    public interface IDBServerInfo
    {
        string ServerName { get; set; }

        string DataBaseName { get; set; }

        int ConnectTimeout { get; set; }

        bool UseTrusted { get; set; }

        string UserName { get; set; }

        string Password { get; set; }
    }

    /// <summary>
    /// The parts of a database connection string, as GetDBServerInfo reads them.
    /// </summary>
    [Serializable]
    public class DBServerInfo : IDBServerInfo
    {
        public string ServerName { get; set; }

        public string DataBaseName { get; set; }

        public int ConnectTimeout { get; set; }

        public bool UseTrusted { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
    #endregion

    #region ProcessVariateHead
    /// <summary>
    /// The process-wide login that GetProcessVariate suspends and SetProcessVariate restores.
    /// </summary>
    public class ProcessVariateHead
    {
        public string DataSource;
        public string UserToken;
        public SymmetricCryptography Symm;
        public UserData LoginInfo;
        public UserData reLoginInfo;
    }
    #endregion

    #region LoginedDataHead
    /// <summary>
    /// Sent with Authenticate as Para3 and returned by it: the password change and kick-out
    /// requests go in, the encrypted user data comes back in UserInfo.
    /// </summary>
    [Serializable]
    public class LoginedDataHead
    {
        public bool ChangePwd;
        public string NewPassword;
        public bool KickOutWorkStation;
        public bool IsCompanyVer;
        public object UserInfo;
    }
    #endregion
}
