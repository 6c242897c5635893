using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region U8SystemInfo
    /// <summary>
    /// This workstation's setup, read from Login.settings beside the library: one name=value
    /// pair a line, '#' starts a comment.
    /// </summary>
    public class U8SystemInfo
    {
        private static Dictionary<string, string> m_Settings;

        internal static string Setting(string name)
        {
            if (m_Settings == null)
            {
                Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in File.ReadAllLines(Path.Combine(new U8SystemInfo().CurrentInsPath(), "Login.settings")))
                {
                    int i = line.IndexOf('=');
                    if (i > 0 && !line.StartsWith("#"))
                        settings[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
                m_Settings = settings;
            }
            string value;
            return m_Settings.TryGetValue(name, out value) ? value : string.Empty;
        }

        public bool IsShowLastLoginInfo()
        {
            return bool.Parse(Setting("ShowLastLoginInfo"));
        }

        public bool IsShowLastOperDate()
        {
            return bool.Parse(Setting("ShowLastOperDate"));
        }

        public bool NeedEnumAppServer
        {
            get
            {
                return bool.Parse(Setting("EnumAppServer"));
            }
        }

        /// <summary>
        /// Whether the login server is installed on this machine; a client checks its patch level
        /// against the server's before it signs in.
        /// </summary>
        public bool IsInstalledServer()
        {
            return bool.Parse(Setting("InstalledServer"));
        }

        /// <summary>
        /// The folder the library was installed in (not that of a shadow copy).
        /// </summary>
        public string CurrentInsPath()
        {
            return Path.GetDirectoryName(new Uri(typeof(U8SystemInfo).Assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// A GUID that stays the same for this machine.
        /// </summary>
        public string WorkStationGUID()
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()))).ToString().ToUpper();
            }
        }

        public string GetAppServerName()
        {
            return Setting("AppServer");
        }

        /// <summary>
        /// Whether the user is the system administrator.
        /// </summary>
        public static bool IsAdmin_AA(string userId)
        {
            return string.Compare(userId, "admin", true) == 0;
        }
    }
    #endregion

    #region U8CultureInfoX
    public class U8CultureInfoX
    {
        /// <summary>
        /// The cultures the library has messages and captions for.
        /// </summary>
        public static List<string> GetInstalledUICulture()
        {
            return new List<string>(new string[] { "zh-CN", "en-US" });
        }

        /// <summary>
        /// The culture of the library's neutral resources.
        /// </summary>
        public static string GetDefaultUICulture()
        {
            return "en-US";
        }
    }
    #endregion
}
