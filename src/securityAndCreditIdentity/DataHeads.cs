using System;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region SubSystemDataHead
    /// <summary>
    /// A sub-system the user entered: the task the login server counts it under.
    /// </summary>
    [Serializable]
    public class SubSystemDataHead
    {
        public string TaskID;
        public string LSSubId;
        public bool IsDemo;
    }
    #endregion

    #region DataSourceContext
    /// <summary>
    /// One entry of the data-source list. Properties, since the login dialog binds its combo to
    /// LogicalName and PhysicsName by name.
    /// </summary>
    [Serializable]
    public class DataSourceContext
    {
        public string PhysicsName { get; set; }

        public string LogicalName { get; set; }

        public UserInfoHead UserInfoEx { get; set; }

        /// <summary>
        /// The name the combo shows, also while it is being bound.
        /// </summary>
        public override string ToString()
        {
            return LogicalName;
        }
    }

    /// <summary>
    /// What the data-source list tells of the user in that account.
    /// </summary>
    [Serializable]
    public class UserInfoHead
    {
        public bool FirstLogin { get; set; }

        public string IndustryType { get; set; }
    }
    #endregion

    #region SecurityPolicyHead
    /// <summary>
    /// The password policy of an account.
    /// </summary>
    [Serializable]
    public class SecurityPolicyHead
    {
        /// <summary>
        /// A user must change the password at the first login.
        /// </summary>
        public bool ModPwdFirstLogin;

        /// <summary>
        /// Users may not change their passwords.
        /// </summary>
        public bool RefusedModify;

        public int MinLength;

        /// <summary>
        /// The least strength in bits (SecurityPolicy.checkEffectiveBitSize) of a new password.
        /// </summary>
        public int MinSecurityLevel;
    }
    #endregion

    public enum AuthenticationMode
    {
        CAAuthen = 2
    }
}
