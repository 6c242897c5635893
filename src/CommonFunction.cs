using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.Login.BO;

namespace SelsaRo.U8.Framework.Login.UI
{
    #region CommonFunction
    /// <summary>
    /// Helpers that the login classes and dialogs share: the login server of the current app
    /// server, the message service, the saved language and the values a token carries.
    /// </summary>
    internal class CommonFunction
    {
        private const string CULTURE_FILE = "selsaroCulture";

        private static CreditIdentity m_CreditIdentity;

        #region Login server
        /// <summary>
        /// The login server of the app server in Cryptography.LoginInfo, made once until
        /// ClearCreditIdentity.
        /// </summary>
        internal static CreditIdentity CallCreditIdentity()
        {
            CreditIdentity creditIdentity = m_CreditIdentity;
            if (creditIdentity == null)
            {
                creditIdentity = new CreditIdentity(Cryptography.LoginInfo.AppServer);
                m_CreditIdentity = creditIdentity;
            }
            return creditIdentity;
        }

        /// <summary>
        /// Drops the cached login server, so the next call goes to the app server named then.
        /// </summary>
        internal static void ClearCreditIdentity()
        {
            m_CreditIdentity = null;
        }
        #endregion

        #region Language
        internal static U8ResService CallU8ResService()
        {
            if (CommonAPI.u8ResService == null)
            {
                CommonAPI.u8ResService = new U8ResService();
            }
            return CommonAPI.u8ResService;
        }

        /// <summary>
        /// The language of the last login through the dialog, else the UI culture when it is
        /// installed, else the default one.
        /// </summary>
        internal static string GetCultureInfo()
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                IsolatedStorageManage.ReadStream(ms, CULTURE_FILE);
                string saved = new StreamReader(ms).ReadToEnd().Trim();
                if (saved.Length != 0)
                {
                    return saved;
                }
            }
            catch (Exception e)
            {
                LogService.WriteInfo("no saved culture: " + e.Message);
            }
            string current = Thread.CurrentThread.CurrentUICulture.Name;
            if (U8CultureInfoX.GetInstalledUICulture().Contains(current))
            {
                return current;
            }
            return U8CultureInfoX.GetDefaultUICulture();
        }

        /// <summary>
        /// Keeps the language of a login through the dialog for the next one.
        /// </summary>
        internal static void SaveCultureInLocal(UserData data, bool showLoginForm)
        {
            if (!showLoginForm || data.LanguageID == null || data.LanguageID.Length == 0)
            {
                return;
            }
            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data.LanguageID));
            IsolatedStorageManage.SaveStream(ms, CULTURE_FILE);
        }
        #endregion

        #region Token
        /// <summary>
        /// The app server that the token names (AppServerName/@Name).
        /// </summary>
        internal static string GetAppServerFromToken(string token)
        {
            string value = null;
            return GetAppServerFromToken(token, ref value);
        }

        /// <summary>
        /// The app server that the token names; value receives the auditor data (Auditor/@Name).
        /// </summary>
        internal static string GetAppServerFromToken(string token, ref string value)
        {
            return GetAppServerFromToken(token, "Auditor", "Name", ref value);
        }

        /// <summary>
        /// The app server that the token names; value receives element/@attribute, empty when the
        /// token has no such element.
        /// </summary>
        internal static string GetAppServerFromToken(string token, string element, string attribute, ref string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(token);
            XmlElement node = (XmlElement)doc.SelectSingleNode("selsaro/" + element);
            value = node == null ? string.Empty : node.GetAttribute(attribute);
            node = (XmlElement)doc.SelectSingleNode("selsaro/AppServerName");
            return node == null ? string.Empty : node.GetAttribute("Name");
        }
        #endregion

        #region Workstation
        /// <summary>
        /// The process and the dll that sign in, as "process;dll".
        /// </summary>
        internal static string GetCurrentProcessInfo(string dllname)
        {
            return Process.GetCurrentProcess().ProcessName + ";" + dllname;
        }

        /// <summary>
        /// The key a caller of GetDefaultConnstring presents; it changes every day.
        /// </summary>
        internal static int GenerateKeyEx()
        {
            DateTime today = DateTime.Today;
            return (today.Year * 10000 + today.Month * 100 + today.Day) % 7919 * 97 + today.DayOfYear;
        }

        /// <summary>
        /// Tells the users of one machine apart in the workstation serial.
        /// </summary>
        internal static string SerialSuffix()
        {
            return "@" + Environment.UserName;
        }

        /// <summary>
        /// The user data that the platform context keeps for the process.
        /// </summary>
        internal static UserData ConvertToMemUserData(UserData data)
        {
            return data;
        }
        #endregion

        #region Windows
        /// <summary>
        /// Brings the form of the handle to the front and activates it.
        /// </summary>
        internal static void SetForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form != null)
            {
                form.BringToFront();
                form.Activate();
            }
        }

        internal static void SetActiveWindow(IntPtr hWnd)
        {
            SetForegroundWindow(hWnd);
        }

        internal static void SwitchToThisWindow(IntPtr hWnd, bool altTab)
        {
            SetForegroundWindow(hWnd);
        }
        #endregion
    }
    #endregion
}
