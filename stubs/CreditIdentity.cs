// Stand-in for the login server's business object, which a real installation reaches on its
// app server. This one runs in the same process and does the server's work from its own data,
// stubs/LoginServer.xml (copied beside the library). Its licence answers always refuse: no
// workstation serial is registered, every sub-system runs as demo and no licence is counted.
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;

namespace SelsaRo.U8.Framework.Login.BO
{
    public class CreditIdentity
    {
        #region Server state
        /// <summary>
        /// A signed-in client, keyed by the uuid it sent.
        /// </summary>
        private class Session
        {
            public string uuid;
            public XmlElement User;
            public XmlElement Account;
            public string DataServer;
            public string DataSource;
            public string SubId;
            public string OperDate;
            public string LanguageID;
            public string WorkStationSerial;
            public byte[] Key;
            public byte[] IV;
            /// <summary>
            /// What a certificate user's device signs for this session.
            /// </summary>
            public string Challenge = Guid.NewGuid().ToString();
            /// <summary>
            /// The sub-system tasks: TaskID to sub-system id.
            /// </summary>
            public Dictionary<string, string> Tasks = new Dictionary<string, string>();
            public bool KickedOut;
        }

        private static readonly object m_Lock = new object();
        private static XmlDocument m_Data;
        private static Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();

        private string m_AppServer;

        /// <summary>
        /// The server as reached on the app server of that name.
        /// </summary>
        public CreditIdentity(string appServer)
        {
            m_AppServer = appServer;
        }

        /// <summary>
        /// Loads the data file on first use. Every call first checks that the app server is one
        /// this server answers to, as a connection to any other would fail.
        /// </summary>
        private XmlElement Data()
        {
            if (m_Data == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(new U8SystemInfo().CurrentInsPath(), "LoginServer.xml"));
                m_Data = doc;
            }
            if (m_AppServer == null || (string.Compare(m_AppServer, Environment.MachineName, true) != 0 && Find("AppServer", "Name", m_AppServer) == null))
            {
                throw new WebException("Unable to connect to the remote server " + m_AppServer, WebExceptionStatus.ConnectFailure);
            }
            return m_Data.DocumentElement;
        }

        private static XmlElement Find(string element, string attribute, string value)
        {
            foreach (XmlElement node in m_Data.DocumentElement.SelectNodes(element))
            {
                if (string.Compare(node.GetAttribute(attribute), value, true) == 0)
                {
                    return node;
                }
            }
            return null;
        }

        private static CustomError Error(string resourceId, string languageId)
        {
            return new CustomError(U8ResService.GetResString(resourceId, languageId), resourceId);
        }

        private static Session SessionOf(string uuid, string languageId)
        {
            Session session;
            if (uuid == null || !m_Sessions.TryGetValue(uuid, out session))
            {
                throw Error("U8.AA.LoginBO.TimeoutLogin", languageId);
            }
            return session;
        }

        private static Session SessionOfToken(string token)
        {
            return SessionOf(new TokenValidator().ValidateRegistration(token), null);
        }

        /// <summary>
        /// The cipher that the client derived from the uuid it sent.
        /// </summary>
        private static SymmetricCryptography ClientCipher(string uuid)
        {
            byte[] key = null;
            byte[] iv = null;
            CommonAPI.GenerateKey(uuid, ref key, ref iv, SymmetricProvider.TripleDES);
            SymmetricCryptography symm = new SymmetricCryptography(SymmetricProvider.TripleDES);
            symm.Key = key;
            symm.IV = iv;
            return symm;
        }

        /// <summary>
        /// The user whose password, encrypted with the client's cipher, is right; else the error
        /// of a wrong user or password.
        /// </summary>
        private static XmlElement CheckUser(string userId, SymmetricCryptography cipher, string encryptedPassword, string languageId)
        {
            XmlElement user = Find("User", "Id", userId);
            string password = null;
            try
            {
                password = cipher.DecryptString(encryptedPassword);
            }
            catch (Exception)
            {
            }
            if (user == null || password == null || user.GetAttribute("Password") != new SecurityPolicy().EnPassWord(password))
            {
                throw Error("U8.AA.LoginBO.ErrorUserOrPassword", languageId);
            }
            return user;
        }

        private static bool HasRight(XmlElement user, string list, string id)
        {
            if (U8SystemInfo.IsAdmin_AA(user.GetAttribute("Id")))
            {
                return true;
            }
            foreach (string item in user.GetAttribute(list).Split(','))
            {
                if (string.Compare(item.Trim(), id, true) == 0)
                    return true;
            }
            return false;
        }
        #endregion

        #region Data sources
        /// <summary>
        /// The data servers for the system administrator or when not asked for accounts; else
        /// the accounts, those of the user when one is given.
        /// </summary>
        private static List<object> DataSources(bool accounts, XmlElement user)
        {
            List<object> list = new List<object>();
            bool admin = user != null && U8SystemInfo.IsAdmin_AA(user.GetAttribute("Id"));
            string element = accounts && !admin ? "Account" : "DataServer";
            foreach (XmlElement node in m_Data.DocumentElement.SelectNodes(element))
            {
                DataSourceContext ds = new DataSourceContext();
                ds.UserInfoEx = new UserInfoHead();
                if (element == "DataServer")
                {
                    ds.PhysicsName = node.GetAttribute("Name");
                    ds.LogicalName = ds.PhysicsName;
                }
                else
                {
                    if (user != null && !HasRight(user, "Accounts", node.GetAttribute("Id")))
                        continue;
                    ds.PhysicsName = node.GetAttribute("DataServer") + "@" + node.GetAttribute("Id");
                    ds.LogicalName = "[" + node.GetAttribute("Id") + "]" + node.GetAttribute("DataServer") + node.GetAttribute("Name");
                    ds.UserInfoEx.IndustryType = node.GetAttribute("IndustryType");
                }
                ds.UserInfoEx.FirstLogin = user != null && user.GetAttribute("FirstLogin") == "true";
                list.Add(ds);
            }
            return list;
        }

        public List<object> GetDataSource(bool accounts)
        {
            lock (m_Lock)
            {
                Data();
                return DataSources(accounts, null);
            }
        }

        public List<object> GetDataSource(bool accounts, string userId)
        {
            lock (m_Lock)
            {
                Data();
                XmlElement user = Find("User", "Id", userId);
                if (user == null)
                {
                    throw Error("U8.AA.LoginBO.ErrorUserOrPassword", null);
                }
                return DataSources(accounts, user);
            }
        }

        /// <summary>
        /// The connection string of the system database.
        /// </summary>
        public string GetDefaultConnstring(string locale)
        {
            lock (m_Lock)
            {
                return Data().GetAttribute("SystemConnString");
            }
        }
        #endregion

        #region Licences
        /// <summary>
        /// No sub-system is licensed here: each runs as demo.
        /// </summary>
        public bool IsDemoToSubSystem(string token, string subId)
        {
            lock (m_Lock)
            {
                Data();
                return true;
            }
        }
        #endregion

        #region Rights
        /// <summary>
        /// The function rights under AuthId that the session's user holds (the system
        /// administrator all of them), comma separated.
        /// </summary>
        public string GetEndSubAuthsWithAuthID(string token, string authId, bool isAdmin, string subId)
        {
            lock (m_Lock)
            {
                Data();
                Session session = SessionOfToken(token);
                List<string> rights = new List<string>();
                foreach (XmlElement function in m_Data.DocumentElement.SelectNodes("Function"))
                {
                    string id = function.GetAttribute("Id");
                    if (id.Length > authId.Length && id.StartsWith(authId, StringComparison.OrdinalIgnoreCase) && HasRight(session.User, "Rights", id))
                        rights.Add(id);
                }
                return string.Join(",", rights.ToArray());
            }
        }
        #endregion

        #region BFDispatch
        /// <summary>
        /// Runs the named server call; each reads and fills CommonParameters as its caller does.
        /// </summary>
        public void BFDispatch(string name, UserData data, ref CommonParameters paras)
        {
            lock (m_Lock)
            {
                XmlElement server = Data();
                string languageId = data == null ? null : data.LanguageID;
                Session session;
                switch (name)
                {
                    case "Authenticate":
                        Authenticate(data, paras);
                        break;
                    case "GetDataSource":
                        paras.Para3 = DataSources(paras.Para2, CheckUser(data.UserId, ClientCipher(data.uuid), data.Password, languageId));
                        break;
                    case "GetSecurityPolicy":
                        paras.Para3 = Policy();
                        break;
                    case "SubAuthenticate":
                        session = SessionOf(data.uuid, languageId);
                        string subId = (string)paras.Para3;
                        if (!HasRight(session.User, "SubSystems", subId))
                        {
                            throw Error("U8.AA.LoginBO.NoRightSubSystem", session.LanguageID);
                        }
                        SubSystemDataHead sub = new SubSystemDataHead();
                        sub.TaskID = Guid.NewGuid().ToString();
                        sub.LSSubId = subId.ToUpper();
                        sub.IsDemo = true;
                        session.Tasks[sub.TaskID] = sub.LSSubId;
                        paras.Para3 = sub;
                        break;
                    case "SubLogout":
                        if (m_Sessions.TryGetValue(data.uuid, out session))
                            session.Tasks.Remove(((SubSystemDataHead)paras.Para3).TaskID);
                        break;
                    case "deletesymmprovider":
                        if (data.uuid != null)
                            m_Sessions.Remove(data.uuid);
                        break;
                    case "GetConfigFromMem":
                        string uuid = new TokenValidator().ValidateRegistration(paras.Para1);
                        UserData config = new UserData();
                        if (uuid != null && m_Sessions.TryGetValue(uuid, out session))
                        {
                            paras.Para1 = uuid;
                            config.uuid = Entry(session);
                        }
                        paras.Para3 = config;
                        break;
                    case "getsymmprovider":
                        paras.Para2 = false;
                        if (data.uuid != null && m_Sessions.TryGetValue(data.uuid, out session))
                        {
                            paras.Para2 = true;
                            paras.Para1 = Convert.ToBase64String(session.Key);
                            paras.Para3 = Convert.ToBase64String(session.IV);
                        }
                        break;
                    case "getfileserverinfo":
                        session = SessionOfToken(paras.Para1);
                        SymmetricCryptography symm = new SymmetricCryptography(SymmetricProvider.RijndaelManaged);
                        symm.Key = session.Key;
                        symm.IV = session.IV;
                        paras.Para3 = symm.EncryptString(Encoding.UTF8.GetBytes(server.GetAttribute("FileServerInfo")));
                        break;
                    case "IsInDemoPeriod":
                        SubSystemDataHead demo = new SubSystemDataHead();
                        demo.LSSubId = (string)paras.Para3;
                        demo.IsDemo = true;
                        paras.Para3 = demo;
                        paras.Para1 = "0";
                        break;
                    case "getaddomain":
                        paras.Para1 = server.GetAttribute("ADDomain");
                        break;
                    case "clearserverCache":
                        if (paras.Para1 == null || paras.Para1.Length == 0)
                            m_Sessions.Clear();
                        else
                            m_Sessions.Remove(paras.Para1);
                        break;
                    case "kickoutworkstation":
                        session = SessionOf(data.uuid, languageId);
                        if (session.Tasks.Remove(paras.Para1))
                            session.KickedOut = true;
                        break;
                    case "refreshworkstationtasks":
                        // Para2 answers whether a task of the workstation was kicked out.
                        paras.Para2 = data.uuid != null && m_Sessions.TryGetValue(data.uuid, out session) && session.KickedOut;
                        break;
                    case "validatesigneddata":
                        // Accepts only the signature of the challenge by the session user's certificate.
                        session = SessionOf(data.uuid, languageId);
                        string certificate = session.User.GetAttribute("Certificate");
                        if (certificate.Length == 0 || string.Compare(session.User.GetAttribute("Id"), paras.Para1, true) != 0
                            || ((UFIDA.U8.Framework.LoginPlugInterface.SignedDataContext)paras.Para3).SignData != selsaro.VariousTech.security.CommonLib.CertDeviceClient.Sign(certificate, session.User.GetAttribute("Id"), session.Challenge))
                        {
                            throw Error("U8.AA.LoginBO.CASignInvalid", languageId);
                        }
                        break;
                    case "getkeymanagestate":
                        paras.Para2 = data.uuid != null && m_Sessions.ContainsKey(data.uuid);
                        break;
                    case "modifyuserpassword":
                        session = SessionOf(data.uuid, languageId);
                        SetPassword(session.User, ClientCipher(data.uuid).DecryptString(paras.Para1), languageId);
                        break;
                    default:
                        throw new NotSupportedException(name);
                }
            }
        }

        private SecurityPolicyHead Policy()
        {
            XmlElement node = (XmlElement)m_Data.DocumentElement.SelectSingleNode("SecurityPolicy");
            SecurityPolicyHead policy = new SecurityPolicyHead();
            policy.ModPwdFirstLogin = bool.Parse(node.GetAttribute("ModPwdFirstLogin"));
            policy.RefusedModify = bool.Parse(node.GetAttribute("RefusedModify"));
            policy.MinLength = int.Parse(node.GetAttribute("MinLength"));
            policy.MinSecurityLevel = int.Parse(node.GetAttribute("MinSecurityLevel"));
            return policy;
        }

        private void SetPassword(XmlElement user, string password, string languageId)
        {
            if (Policy().RefusedModify)
            {
                throw Error("U8.AA.LoginBO.ErrorPasswordRefusedModify", languageId);
            }
            user.SetAttribute("Password", new SecurityPolicy().EnPassWord(password));
            user.SetAttribute("FirstLogin", "false");
        }
        #endregion

        #region Authenticate
        /// <summary>
        /// Checks user, password, data source and rights, then opens a session under the uuid.
        /// Para1 returns the token, Para2 whether the workstation serial is registered (never
        /// here) and Para3 the LoginedDataHead with the encrypted user data.
        /// </summary>
        private void Authenticate(UserData data, CommonParameters paras)
        {
            string languageId = data.LanguageID;
            SymmetricCryptography cipher = ClientCipher(data.uuid);
            string userId = null;
            try
            {
                userId = cipher.DecryptString(data.UserId);
            }
            catch (Exception)
            {
            }
            XmlElement user = CheckUser(userId, cipher, data.Password, languageId);
            bool admin = U8SystemInfo.IsAdmin_AA(user.GetAttribute("Id"));

            // A data source is "data server@account"; '#' stands for the default data server.
            // The system administrator may name a data server alone.
            string[] parts = data.DataSource == null ? new string[] { string.Empty } : data.DataSource.Split('@');
            XmlElement dataServer = Find("DataServer", "Name", parts[0] == "#" ? m_Data.DocumentElement.GetAttribute("DefaultDataServer") : parts[0]);
            XmlElement account = parts.Length == 2 ? Find("Account", "Id", parts[1]) : null;
            if (dataServer == null || parts.Length > 2
                || (!admin && (account == null || string.Compare(account.GetAttribute("DataServer"), dataServer.GetAttribute("Name"), true) != 0)))
            {
                throw Error("U8.AA.LoginBO.ErrorDataSource", languageId);
            }
            if (!admin && !HasRight(user, "Accounts", account.GetAttribute("Id")))
            {
                throw Error("U8.AA.LoginBO.NoRightAccount", languageId);
            }
            if (!HasRight(user, "SubSystems", data.cSubID))
            {
                throw Error("U8.AA.LoginBO.NoRightSubSystem", languageId);
            }

            // The same user in the same account on another workstation.
            LoginedDataHead logined = (LoginedDataHead)paras.Para3;
            foreach (Session other in new List<Session>(m_Sessions.Values))
            {
                if (other.User == user && other.Account == account && other.WorkStationSerial != data.WorkStationSerial && other.uuid != data.uuid)
                {
                    if (!logined.KickOutWorkStation)
                    {
                        throw Error("U8.AA.LoginBO.ErrorDuaLogin", languageId);
                    }
                    m_Sessions.Remove(other.uuid);
                }
            }

            if (logined.ChangePwd)
            {
                SetPassword(user, cipher.DecryptString(logined.NewPassword), languageId);
            }

            Session session = new Session();
            session.uuid = data.uuid;
            session.User = user;
            session.Account = account;
            session.DataServer = dataServer.GetAttribute("Name");
            session.DataSource = account == null ? session.DataServer : session.DataServer + "@" + account.GetAttribute("Id");
            session.SubId = data.cSubID;
            session.OperDate = data.operDate;
            session.LanguageID = languageId;
            session.WorkStationSerial = data.WorkStationSerial;
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                session.Key = rijndael.Key;
                session.IV = rijndael.IV;
            }
            m_Sessions[session.uuid] = session;

            paras.Para1 = "<selsaro><SignedToken id=\"" + session.uuid + "\" /></selsaro>";
            paras.Para2 = false;
            logined.IsCompanyVer = bool.Parse(m_Data.DocumentElement.GetAttribute("IsCompanyVer"));
            logined.UserInfo = Entry(session);
            paras.Para3 = logined;
        }

        /// <summary>
        /// The session's user data: an Entry element whose attributes are encrypted with the key
        /// of the session's uuid.
        /// </summary>
        private string Entry(Session session)
        {
            XmlElement server = m_Data.DocumentElement;
            XmlElement user = session.User;
            XmlElement account = session.Account;
            XmlElement source = account != null ? account : Find("DataServer", "Name", session.DataServer);
            Hashtable ports = new Hashtable();
            ports["http"] = server.GetAttribute("HttpPort");
            SymmetricCryptography cipher = ClientCipher(session.uuid);
            string[,] values = {
                { "user", user.GetAttribute("Id") },
                { "data", user.GetAttribute("Password") },
                { "accid", account == null ? string.Empty : account.GetAttribute("Id") },
                { "appserver", m_AppServer },
                { "subid", session.SubId },
                { "iyear", source.GetAttribute("Year") },
                { "connstring", source.GetAttribute("ConnString") },
                { "operdate", session.OperDate },
                { "datasource", session.DataSource },
                { "languageid", session.LanguageID },
                { "workstationserial", session.WorkStationSerial },
                { "rightserver", m_AppServer },
                { "iscompanyver", server.GetAttribute("IsCompanyVer") },
                { "secondconnstring", CustomXmlSerializer.Serialize("Hashtable", new Hashtable()) },
                { "employeeid", user.GetAttribute("EmployeeId") },
                { "isadmin", U8SystemInfo.IsAdmin_AA(user.GetAttribute("Id")).ToString() },
                { "username", user.GetAttribute("Name") },
                { "accname", source.GetAttribute("Name") },
                { "enttypeid", source.GetAttribute("EntTypeId") },
                { "imonth", DateTime.Parse(session.OperDate).Month.ToString() },
                { "appServerserial", server.GetAttribute("Serial") },
                { "roles", user.GetAttribute("Roles") },
                { "protocolport", CustomXmlSerializer.Serialize("protocolport", ports) },
                { "barcode", string.Empty },
                { "customer", server.GetAttribute("Customer") },
                { "authenmode", user.GetAttribute("AuthenMode").Length == 0 ? "0" : user.GetAttribute("AuthenMode") },
                { "authenextrainfo", session.Challenge },
                { "industrytype", source.GetAttribute("IndustryType") },
                { "issendim", "False" },
                { "ibeginyear", source.GetAttribute("BeginYear") },
                { "aiosrv", string.Empty }
            };
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = CustomTypeAlias.CreateXmlWriter(sw);
            xtw.WriteStartElement("selsaro");
            xtw.WriteStartElement("Entry");
            for (int i = 0; i < values.GetLength(0); i++)
            {
                xtw.WriteAttributeString(values[i, 0], cipher.EncryptString(values[i, 1]));
            }
            xtw.WriteEndElement();
            xtw.WriteEndElement();
            xtw.Close();
            return sw.ToString();
        }
        #endregion
    }
}
