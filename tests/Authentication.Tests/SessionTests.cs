/*
 * Exercises the login object without its dialog, against a local server at "localhost" that keeps
 * accounts, users and sessions in shared static state. SignIn is the usual way in: each test that
 * uses it must call ShutDown, usually in a finally block, so no session is left behind for the
 * next test. AssertFails checks a refused call by its resource id and its localized text. Tests
 * that change the demo password restore it before they end, because later tests sign in with the
 * original one.
 */
using System;
using System.Xml;
using Xunit;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace Authentication.Tests
{
    /// <summary>
    /// A host calling clsLogin without the dialog, against the login server stand-in.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// Signs in to sub-system GL on "localhost" with the given user, password, account and
        /// workstation, using English messages. The caller owns the returned login and must shut it
        /// down.
        /// </summary>
        internal static clsLogin SignIn(string user, string pwd, string account, string serial)
        {
            clsLogin login = new clsLogin();
            login.LanguageID = "en-US";
            // Passing ErrDescript as the assertion message makes a failed sign-in report the
            // server's own reason rather than just false.
            Assert.True(login.login("GL", user, pwd, "localhost", "2026-03-15", account, serial), login.ErrDescript);
            return login;
        }

        /// <summary>
        /// Makes the login server stand-in read its data file again and forget its sessions,
        /// after a test that changed a password.
        /// </summary>
        internal static void ResetServer()
        {
            // Both members are private statics, so they are reached by reflection. If either field
            // is renamed, GetField returns null and the next call throws a NullReferenceException.
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            // Setting the static to null drops the cached data. The next line then empties the
            // session dictionary in place rather than replacing it.
            typeof(SelsaRo.U8.Framework.Login.BO.CreditIdentity).GetField("m_Data", flags).SetValue(null, null);
            ((System.Collections.IDictionary)typeof(SelsaRo.U8.Framework.Login.BO.CreditIdentity).GetField("m_Sessions", flags).GetValue(null)).Clear();
        }

        /// <summary>
        /// Checks a refused call three ways: the call returned false, the last error resource id
        /// matches, and ErrDescript equals that resource's en-US text. The third check only holds
        /// if the login's LanguageID is "en-US".
        /// </summary>
        private static void AssertFails(clsLogin login, bool result, string resId)
        {
            Assert.False(result);
            Assert.Equal(resId, login.GetLastErrorResID().ResId);
            Assert.Equal(U8ResService.GetResString(resId, "en-US"), login.ErrDescript);
        }

        [Fact]
        public void Login_SignsInSilently()
        {
            // Clears the process-wide static before signing in, so the dataSource assertion below
            // reads the value that this login sets.
            Cryptography.m_DataSource = null;
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            try
            {
                // The user token is an XML string, so checking for the element name is enough to
                // see that a signed token came back.
                Assert.Contains("SignedToken", login.userToken);
                Assert.Equal("#@001", login.dataSource);
                Assert.False(login.IsCompanyVer);
                UserData info = login.GetLoginInfo();
                Assert.Equal("Demo User", info.UserName);
                Assert.Equal("001", info.AccID);
                Assert.Equal("Demo Company", info.AccName);
                Assert.Equal("2026-03-15", info.operDate);
                Assert.Equal(3, info.iMonth);
                Assert.Equal("en-US", info.LanguageID);
                Assert.Equal("demo", info.Auditor.AuditorId);
                // Shuts down and then signs in again on the same instance, which shows that an
                // instance can be reused after ShutDown.
                login.ShutDown();

                // No working date means today.
                Assert.True(login.login("GL", "demo", "demo", "localhost", null, "001", "WS-1"), login.ErrDescript);
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), login.GetLoginInfo().operDate);
            }
            finally
            {
                login.ShutDown();
            }
        }

        /// <summary>
        /// Uses one instance for every refusal, so each AssertFails reads the error left by the
        /// call just before it.
        /// </summary>
        [Fact]
        public void Login_RefusesWrongPasswordSubSystemAndServer()
        {
            clsLogin login = new clsLogin();
            login.LanguageID = "en-US";

            AssertFails(login, login.login("GL", "demo", "wrong", "localhost", "2026-03-15", "001", "WS-1"), "U8.AA.LoginBO.ErrorUserOrPassword");
            // "G" is not an accepted sub-system id, "nohost" cannot be reached, and account "009"
            // does not exist. newuser is refused on account 002 and on sub-system SA, although the
            // same user may sign in to GL on 001.
            AssertFails(login, login.login("G", "demo", "demo", "localhost", "2026-03-15", "001", "WS-1"), "U8.AA.LoginBO.InvalidateSubID");
            AssertFails(login, login.login("GL", "demo", "demo", "nohost", "2026-03-15", "001", "WS-1"), "U8.AA.LoginBO.ExceptionIIS2");
            AssertFails(login, login.login("GL", "demo", "demo", "localhost", "2026-03-15", "009", "WS-1"), "U8.AA.LoginBO.ErrorDataSource");
            AssertFails(login, login.login("GL", "newuser", "welcome", "localhost", "2026-03-15", "002", "WS-1"), "U8.AA.LoginBO.NoRightAccount");
            AssertFails(login, login.login("SA", "newuser", "welcome", "localhost", "2026-03-15", "001", "WS-1"), "U8.AA.LoginBO.NoRightSubSystem");

            // Changing LanguageID alone switches ErrDescript to that language's resource text for
            // the same error.
            login.LanguageID = "zh-CN";
            Assert.False(login.login("GL", "demo", "wrong", "localhost", "2026-03-15", "001", "WS-1"));
            Assert.Equal("操作员或密码错误。", login.ErrDescript);
        }

        [Fact]
        public void Login_ChangesPasswordOnSignIn()
        {
            clsLogin login = new clsLogin();
            login.LanguageID = "en-US";
            // In this overload, true with a new password changes the password as part of a
            // successful sign-in. The final false leaves any other session in place.
            Assert.True(login.login("GL", "demo", "demo", "localhost", "2026-03-15", "001", "WS-1", true, "Changed#2026", false), login.ErrDescript);
            login.ShutDown();
            try
            {
                AssertFails(login, login.login("GL", "demo", "demo", "localhost", "2026-03-15", "001", "WS-1"), "U8.AA.LoginBO.ErrorUserOrPassword");
            }
            finally
            {
                // Runs in finally so the demo password goes back to "demo" even when the check
                // above fails. It uses the same overload with the new password as the old one.
                Assert.True(login.login("GL", "demo", "Changed#2026", "localhost", "2026-03-15", "001", "WS-1", true, "demo", false), login.ErrDescript);
                login.ShutDown();
            }
        }

        [Fact]
        public void Login_SecondWorkstationGetsDualLoginUntilItKicksTheFirstOut()
        {
            clsLogin first = SignIn("demo", "demo", "002", "WS-A");
            clsLogin second = new clsLogin();
            second.LanguageID = "en-US";
            try
            {
                // Same user and account from another workstation: with the last argument false,
                // the second login is refused and the first session stays alive.
                AssertFails(second, second.login("GL", "demo", "demo", "localhost", "2026-03-15", "002", "WS-B", false, "", false), "U8.AA.LoginBO.ErrorDuaLogin");
                Assert.True(first.GetAppServerState(first.GetLoginInfo().uuid));

                // With the last argument true, the second workstation takes over, and the first
                // session's uuid no longer reports as active on the server.
                Assert.True(second.login("GL", "demo", "demo", "localhost", "2026-03-15", "002", "WS-B", false, "", true), second.ErrDescript);
                Assert.False(first.GetAppServerState(first.GetLoginInfo().uuid));
            }
            finally
            {
                first.ShutDown();
                second.ShutDown();
            }
        }

        [Fact]
        public void GetLoginInfo_ReadsAnotherLoginsTokenWithItsAuditor()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            // Setting an auditor on the login changes what its token carries. A second instance
            // that reads the token sees that auditor, not the signed-in user.
            AuditorContext auditor = new AuditorContext();
            auditor.AuditorId = "E009";
            auditor.AuditorName = "Auditor Nine";
            login.Auditor = auditor;
            string token = login.userToken;
            clsLogin other = new clsLogin();

            // A fresh instance that has never signed in can still resolve a token issued by
            // another instance.
            UserData info = other.GetLoginInfo(token);

            Assert.Equal("demo", info.UserId);
            Assert.Equal("Demo Company", info.AccName);
            Assert.Equal("E009", info.Auditor.AuditorId);
            Assert.Equal("Auditor Nine", info.Auditor.AuditorName);

            login.ShutDown();
            // After the issuing login shuts down, its token gives null with TimeoutLogin. An empty
            // token gives NotCompleteLogin instead.
            Assert.Null(other.GetLoginInfo(token));
            Assert.Equal("U8.AA.LoginBO.TimeoutLogin", other.GetLastErrorResID().ResId);
            Assert.Null(other.GetLoginInfo(""));
            Assert.Equal("U8.AA.LoginBO.NotCompleteLogin", other.GetLastErrorResID().ResId);
        }

        [Fact]
        public void SubLogin_EntersAndLeavesSubSystem()
        {
            // SubLogin before any sign-in returns null and records NotCompleteLogin rather than
            // throwing.
            clsLogin notSignedIn = new clsLogin();
            Assert.Null(notSignedIn.SubLogin("GL"));
            Assert.Equal("U8.AA.LoginBO.NotCompleteLogin", notSignedIn.GetLastErrorResID().ResId);

            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            try
            {
                ProductContext context = login.SubLogin("SA");

                // The sub-system context carries the main token, the sub-system id and a new task
                // id. GetTaskID and GetSubLoginInfo return that same id until SubLogout clears it
                // to an empty string.
                Assert.Equal(login.userToken, context.calledContext.token);
                Assert.Equal("SA", context.calledContext.subId);
                Assert.NotEmpty(context.calledContext.TaskID);
                Assert.Equal(context.calledContext.TaskID, login.GetTaskID("SA"));
                Assert.Equal(context.calledContext.TaskID, login.GetSubLoginInfo("SA").TaskID);
                // Each sub-system gets its own task id, so entering GL yields a different id than
                // SA.
                Assert.NotEqual(context.calledContext.TaskID, login.SubLogin("GL").calledContext.TaskID);

                login.SubLogout("SA");
                Assert.Equal(string.Empty, login.GetTaskID("SA"));

                Assert.Null(login.SubLogin("AR"));
                Assert.Equal("U8.AA.LoginBO.NoRightSubSystem", login.GetLastErrorResID().ResId);
            }
            finally
            {
                login.ShutDown();
            }
        }

        [Fact]
        public void ShutDown_EndsSessionOnServer()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            string uuid = login.GetLoginInfo().uuid;
            Assert.True(login.GetAppServerState(uuid));

            login.ShutDown();

            Assert.False(login.GetAppServerState(uuid));
        }

        private static string[] Codes(string dataSourceXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(dataSourceXml);
            XmlNodeList nodes = doc.SelectNodes("selsaro/data/DataSource");
            string[] codes = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
            {
                codes[i] = ((XmlElement)nodes[i]).GetAttribute("code") + "|" + ((XmlElement)nodes[i]).GetAttribute("firstLogin");
            }
            return codes;
        }

        [Fact]
        public void GetDataSource_ListsAccountsOfServerAndUser()
        {
            clsLogin login = new clsLogin();

            // With the server alone, every account is listed. With a user name or a logininfo XML,
            // only that user's accounts are listed. newuser's entry is flagged as a first login,
            // and admin sees only "(default)".
            Assert.Equal(new[] { "(default)@001|False", "(default)@002|False" }, Codes(login.GetDataSource("localhost")));
            Assert.Equal(new[] { "(default)@001|True" }, Codes(login.GetDataSource("localhost", "newuser")));
            Assert.Equal(new[] { "(default)@001|True" }, Codes(login.GetDataSource("localhost", "<logininfo userid=\"newuser\" password=\"welcome\" languageid=\"en-US\" />")));
            Assert.Equal(new[] { "(default)|False" }, Codes(login.GetDataSource("localhost", "<logininfo userid=\"admin\" password=\"admin\" languageid=\"en-US\" />")));

            // A wrong password in the logininfo XML throws a plain Exception whose message is the
            // English resource text.
            Exception e = Assert.Throws<Exception>(() => login.GetDataSource("localhost", "<logininfo userid=\"newuser\" password=\"bad\" languageid=\"en-US\" />"));
            Assert.Equal(U8ResService.GetResString("U8.AA.LoginBO.ErrorUserOrPassword", "en-US"), e.Message);
        }

        [Fact]
        public void GetDefaultConnstring_NeedsTheDaysKey()
        {
            clsLogin login = new clsLogin();

            // The argument is the server, the key from GenerateKeyEx and the language, separated
            // by tabs. Any other key, or no key at all, gives an empty string instead of the
            // connection string.
            Assert.Equal("data source=localhost;user id=sa;password=;initial catalog=UFSystem;Connect Timeout=30",
                login.GetDefaultConnstring("localhost\t" + CommonFunction.GenerateKeyEx() + "\ten-US"));
            Assert.Equal(string.Empty, login.GetDefaultConnstring("localhost\t" + (CommonFunction.GenerateKeyEx() + 1)));
            Assert.Equal(string.Empty, login.GetDefaultConnstring("localhost"));
        }

        [Fact]
        public void Licences_AreRefused()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            try
            {
                // Every sub-system counts as demo: both IsDemoToSubSystem overloads return true,
                // the sub-login info is flagged IsDemo, and the licence sum is zero.
                Assert.True(login.IsDemoToSubSystem(login.userToken, "GL"));
                Assert.True(login.IsDemoToSubSystem(login.userToken, "GL", 1));
                Assert.True(login.SubLogin("GL") != null && login.GetSubLoginInfo("GL").IsDemo);
                Assert.Equal(0, login.GetSubLicenseSum("localhost", "GL"));
            }
            finally
            {
                login.ShutDown();
            }
        }

        [Fact]
        public void SessionQueries_AnswerForIssuedTokenOnly()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            try
            {
                Assert.Equal("GL0101", login.GetEndSubAuthsWithAuthID(login.userToken, "GL01", false, "GL"));
                Assert.Equal("selsaro.local", login.GetADDomain());
                Assert.Equal("<fileserver address=\"localhost\" share=\"files\" />", login.GetFileServerInfo(login.userToken, false));

                // Builds a token of the right shape around a random id that the server never
                // issued, so both queries must throw.
                string foreign = "<selsaro><SignedToken id=\"" + Guid.NewGuid() + "\" /></selsaro>";
                Assert.Throws<Exception>(() => login.GetFileServerInfo(foreign, false));
                Assert.Throws<Exception>(() => login.GetEndSubAuthsWithAuthID(foreign, "GL01", false, "GL"));
            }
            finally
            {
                login.ShutDown();
            }
        }

        [Fact]
        public void ModifyUserPassword_ChangesThePasswordOfTheSession()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            try
            {
                // Changes the password of the signed-in user through the session. After shutdown,
                // the old password no longer works and the new one does.
                login.ModifyUserPassword("Modified#1");
                login.ShutDown();
                Assert.False(new clsLogin().login("GL", "demo", "demo", "localhost", "2026-03-15", "001", "WS-1"));
                login = SignIn("demo", "Modified#1", "001", "WS-1");
            }
            finally
            {
                // The finally block restores "demo" on whichever instance is current, the original
                // one or the new one, so later tests can still sign in.
                login.ModifyUserPassword("demo");
                login.ShutDown();
            }
            // Without a signed-in session, changing a password throws.
            Assert.Throws<Exception>(() => new clsLogin().ModifyUserPassword("x"));
        }

        [Fact]
        public void ClearAppServerCache_EndsTheSession()
        {
            clsLogin login = SignIn("demo", "demo", "001", "WS-1");
            string uuid = login.GetLoginInfo().uuid;

            // Clearing the cache for a uuid ends that session on the server. After that, its token
            // no longer resolves, even on another instance.
            login.ClearAppServerCache(uuid);

            Assert.False(login.GetAppServerState(uuid));
            Assert.Null(new clsLogin().GetLoginInfo(login.userToken));
            login.ShutDown();
        }

        [Fact]
        public void ProcessVariate_SuspendsAndRestoresTheProcessLogin()
        {
            clsLogin first = SignIn("demo", "demo", "001", "WS-1");
            clsLogin second = null;
            try
            {
                // Cryptography keeps the current user token as process-wide static state, and the
                // last login overwrites it.
                string token = Cryptography.m_userToken;
                string cipherText = Cryptography.EncryptString("secret");
                Assert.Equal("secret", Cryptography.DecryptString(cipherText));
                byte[] key = null;
                byte[] iv = null;
                // A TripleDES key derived from the session uuid decrypts what
                // Cryptography.EncryptString produced, so the static encryption is tied to the
                // current session.
                CommonAPI.GenerateKey(first.GetLoginInfo().uuid, ref key, ref iv, SymmetricProvider.TripleDES);
                SymmetricCryptography session = new SymmetricCryptography(SymmetricProvider.TripleDES);
                session.Key = key;
                session.IV = iv;
                Assert.Equal("secret", session.DecryptString(cipherText));

                // Captures this process's login state before another user signs in.
                // SetProcessVariate later puts back both the token and the key, which the two
                // assertions after it show.
                ProcessVariateHead suspended = first.GetProcessVariate();
                second = SignIn("newuser", "welcome", "001", "WS-1");
                Assert.NotEqual(token, Cryptography.m_userToken);

                first.SetProcessVariate(suspended);

                Assert.Equal(token, Cryptography.m_userToken);
                Assert.Equal("secret", Cryptography.DecryptString(cipherText));

                // Another instance that restores the login, then signs out.
                suspended.reLoginInfo = first.GetLoginInfo();
                clsLogin restored = new clsLogin();
                restored.SetProcessVariate(suspended);
                restored.ShutDown();
            }
            finally
            {
                first.ShutDown();
                if (second != null)
                    second.ShutDown();
            }
        }
    }
}
