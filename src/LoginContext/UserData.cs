/*
 * A serializable bag of settable properties describing a signed-in user, with no logic of its own;
 * apart from the two Hashtable properties and the auditor, every value is a string, int or bool.
 */
using System;
using System.Collections;

namespace SelsaRo.U8.Framework.LoginContext
{
    #region UserData
    /// <summary>
    /// What the login server knows of a signed-in user. clsLogin fills it from the encrypted
    /// Entry element that Authenticate and GetConfigFromMem return.
    /// </summary>
    [Serializable]
    public class UserData
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// This value is the seed of CommonAPI.GenerateKey, and the same seed gives the same key
        /// and IV, so a session's cipher can be rebuilt from this string alone.
        /// </summary>
        public string uuid { get; set; }
        public string AccID { get; set; }
        public string AccName { get; set; }
        public string AppServer { get; set; }
        public string AppServerSerial { get; set; }
        public string cSubID { get; set; }
        public string iYear { get; set; }
        public string iBeginYear { get; set; }
        public int iMonth { get; set; }
        public string ConnString { get; set; }
        /// <summary>
        /// In CustomXmlSerializer's XML form each entry becomes an item element with key and value
        /// attributes. The table comes back with string keys and values, so entries of any other
        /// type lose their type on the way.
        /// </summary>
        public Hashtable SecondConnString { get; set; }
        public string operDate { get; set; }
        public string DataSource { get; set; }
        public string LanguageID { get; set; }
        public string WorkStationSerial { get; set; }
        public string RightServer { get; set; }
        public string AIOServer { get; set; }
        public Hashtable ProtocolPort { get; set; }
        public bool IsCompanyVer { get; set; }
        public bool IsAdmin { get; set; }
        public string EmployeeId { get; set; }
        public string UserName { get; set; }
        public string EntTypeID { get; set; }
        public string IndustryType { get; set; }
        public string Roles { get; set; }
        public string BarCode { get; set; }
        public string Customer { get; set; }
        public int AuthenMode { get; set; }
        public string AuthenExtraInfo { get; set; }
        public bool isSendIM { get; set; }
        public _AuditorContext Auditor { get; set; }
    }
    #endregion
}
