/*
 * Drives clsLogin.login through scripted dialogs, where each UiScript step is a Func<bool> acting
 * on the form it targets. The internal helpers build the recurring steps: filling the form,
 * waiting for the account list, pressing a button and closing the registration notice. CATests
 * reuses these helpers. The tests cover a full sign-in and what the next dialog remembers, the
 * message each bad field raises, taking over another workstation's session, changing a password,
 * switching the language and listing configured servers. Sessions that tests open are shut down,
 * and password changes are undone by ResetServer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using selsaro.VariousTech.securityAndCreditIdentity;
using UFIDA.U8.Framework.Login.UIForm;
using UFidaLoginOverAll.Forms;

namespace Authentication.Tests
{
    /// <summary>
    /// A host calling login(subId): the login dialog, filled in and clicked as a person would.
    /// </summary>
    public class LoginDialogTests
    {
        /// <summary>
        /// Expected texts are read in English to match the en-US language that NewLogin sets.
        /// </summary>
        private static string Message(string id)
        {
            return U8ResService.GetResString(id, "en-US");
        }

        /// <summary>
        /// Types server, user and password, leaving each box, and drops the account list.
        /// </summary>
        internal static Func<bool> Fill(string server, string user, string pwd)
        {
            // Each box is focused before its text is set, so the previous box loses focus as it
            // would when a person tabs through. Opening the account list starts its load, which
            // the enabled waiting bar confirms; Choose then waits for the load to end.
            return UiScript.On<FrmLogin>(f =>
            {
                f.cboDomains.Focus();
                f.cboDomains.Text = server;
                f.txtUser.Focus();
                f.txtUser.Text = user;
                f.txtPWD.Focus();
                f.txtPWD.Text = pwd;
                f.cboDataSource.Focus();
                UiScript.Raise(f.cboDataSource, "OnDropDown");
                Assert.True(((Control)typeof(FrmLogin).GetField("graWaitingBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f)).Enabled);
            });
        }

        /// <summary>
        /// Waits for the account list, then picks the account, if one is given.
        /// </summary>
        internal static Func<bool> Choose(string account)
        {
            // Returns false until the login form is open and its account list has been enabled by
            // the finished load.
            return () =>
            {
                FrmLogin f = UiScript.Open<FrmLogin>();
                if (f == null || !f.cboDataSource.Enabled)
                    return false;
                if (account != null)
                {
                    // The list holds DataSourceContext items, and the index is found by
                    // PhysicsName. SelectionChangeCommitted is raised by hand because setting
                    // SelectedIndex in code does not raise it; a name that is not found gives
                    // index -1, which means no selection.
                    f.cboDataSource.SelectedIndex = ((List<object>)f.cboDataSource.DataSource).FindIndex(d => ((DataSourceContext)d).PhysicsName == account);
                    UiScript.Raise(f.cboDataSource, "OnSelectionChangeCommitted");
                }
                return true;
            };
        }

        internal static Func<bool> Press(string button)
        {
            // The button is looked up by its control name among the form's top-level controls.
            return UiScript.On<FrmLogin>(f => UiScript.Click((Button)f.Controls[button]));
        }

        /// <summary>
        /// Closes the registration notice with OK; in these scripts it appears after each
        /// successful sign-in.
        /// </summary>
        internal static readonly Func<bool> CloseUnregisteredNotice = UiScript.On<FrmRegSerialNum>(f => f.DialogResult = DialogResult.OK);

        /// <summary>
        /// en-US makes the dialog's messages match the texts that Message builds.
        /// </summary>
        private static clsLogin NewLogin()
        {
            clsLogin login = new clsLogin();
            login.LanguageID = "en-US";
            return login;
        }

        [Fact]
        public void Dialog_SignsInAndRemembersTheLogin()
        {
            // Choose the account that the dialog does not show yet, so that the next one shows
            // what this sign-in saved.
            string account = null;
            clsLogin login = NewLogin();
            // Choose is wrapped in a lambda so that it is built only when the step runs, after the
            // first step has set account; calling Choose(account) directly would capture null.
            using (new UiScript(
                UiScript.On<FrmLogin>(f => account = f.dataSource == "(default)@002" ? "(default)@001" : "(default)@002"),
                Fill("localhost", "demo", "demo"),
                () => Choose(account)(),
                UiScript.On<FrmLogin>(f => ((DateTimePicker)f.Controls["dTPDate"]).Value = new DateTime(2026, 4, 1)),
                Press("cmdSubmit"),
                CloseUnregisteredNotice))
            {
                Assert.True(login.login("GL"), login.ErrDescript);
            }
            UserData info = login.GetLoginInfo();
            Assert.Equal(account, info.DataSource);
            // The account ID is the text after the first ten characters, "(default)@", so
            // (default)@001 gives 001.
            Assert.Equal(account.Substring(10), info.AccID);
            // The date set in the picker comes back as year-month-day with dashes.
            Assert.Equal("2026-04-01", info.operDate);
            login.ShutDown();

            string server = null, user = null, shown = null;
            // A plain clsLogin is used to read what the dialog prefills and then cancel, so login
            // returns false.
            clsLogin next = new clsLogin();
            using (new UiScript(
                UiScript.On<FrmLogin>(f =>
                {
                    server = f.cboDomains.Text;
                    user = f.txtUser.Text;
                    shown = f.dataSource;
                }),
                Press("cmdCancel")))
            {
                Assert.False(next.login("GL"));
            }
            Assert.Equal("localhost", server);
            Assert.Equal("demo", user);
            Assert.Equal(account, shown);
        }

        [Fact]
        public void Dialog_ShowsMistakesAndStaysOpenUntilCancel()
        {
            clsLogin login = NewLogin();
            // Each bad submit shows one message and leaves the dialog open. The order is: empty
            // server, empty user, a user name with surrounding spaces, no account chosen, and
            // finally a wrong password after a proper fill.
            using (new UiScript(
                UiScript.On<FrmLogin>(f => f.cboDomains.Text = string.Empty),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.NullAppServerName"), DialogResult.OK),
                UiScript.On<FrmLogin>(f =>
                {
                    f.cboDomains.Text = "localhost";
                    f.txtUser.Text = string.Empty;
                }),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.NullUser"), DialogResult.OK),
                UiScript.On<FrmLogin>(f => f.txtUser.Text = " asUser "),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.UserInvalidate2"), DialogResult.OK),
                UiScript.On<FrmLogin>(f =>
                {
                    // Moving focus from the user box to the password box lets the new name be
                    // taken the way Fill does it before submitting.
                    f.txtUser.Focus();
                    f.txtUser.Text = "nobody";
                    f.txtPWD.Focus();
                }),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.NullDataSource"), DialogResult.OK),
                Fill("localhost", "demo", "demo"),
                Choose(null),
                UiScript.On<FrmLogin>(f => f.txtPWD.Text = "wrong"),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.ErrorUserOrPassword"), DialogResult.OK),
                Press("cmdCancel")))
            {
                Assert.False(login.login("GL"));
            }
            // Cancelling records the cancel-login resource as the last error.
            Assert.Equal("U8.AA.LoginBO.CancelLogin", login.GetLastErrorResID().ResId);
        }

        [Fact]
        public void Dialog_KicksOutTheOtherWorkstationOnYes()
        {
            // The same account is already signed in from another workstation, which the
            // duplicate-login question offers to take over.
            clsLogin other = SessionTests.SignIn("demo", "demo", "001", "WS-OTHER");
            string otherUuid = other.GetLoginInfo().uuid;
            clsLogin login = NewLogin();
            using (new UiScript(
                Fill("localhost", "demo", "demo"),
                Choose("(default)@001"),
                Press("cmdSubmit"),
                UiScript.Answer(Message("U8.AA.LoginBO.ErrorDuaLogin"), DialogResult.Yes),
                CloseUnregisteredNotice))
            {
                Assert.True(login.login("GL"), login.ErrDescript);
            }
            // The taken-over session reports false, and the new one reports true.
            Assert.False(other.GetAppServerState(otherUuid));
            Assert.True(login.GetAppServerState(login.GetLoginInfo().uuid));
            login.ShutDown();
            other.ShutDown();
        }

        [Fact]
        public void Dialog_ChangesPasswordWhenAskedOrOnFirstLogin()
        {
            // ResetServer restores the changed passwords, even if an assertion fails, so that
            // later tests can sign in.
            try
            {
                clsLogin login = NewLogin();
                // With the change-password box ticked, submit opens the password form. A
                // mismatched confirmation and a too-weak password are each refused with a message,
                // and the form stays open until a valid new password is given.
                using (new UiScript(
                    Fill("localhost", "demo", "demo"),
                    Choose("(default)@001"),
                    UiScript.On<FrmLogin>(f => ((CheckBox)f.Controls["chkChangePwd"]).Checked = true),
                    Press("cmdSubmit"),
                    UiScript.On<FrmPassword>(p =>
                    {
                        p.txtNew.Text = "Brand#New1";
                        p.txtConfirm.Text = "Brand#New2";
                        UiScript.Click(p.cmdOK);
                    }),
                    UiScript.Answer(Message("U8.AA.LoginBO.PasswordNotMatch"), DialogResult.OK),
                    UiScript.On<FrmPassword>(p =>
                    {
                        p.txtNew.Text = "short";
                        p.txtConfirm.Text = "short";
                        UiScript.Click(p.cmdOK);
                    }),
                    UiScript.Answer(Message("U8.AA.LoginBO.PasswordTooWeak").Substring(0, 20), DialogResult.OK),
                    UiScript.On<FrmPassword>(p =>
                    {
                        p.txtConfirm.Text = p.txtNew.Text = "Brand#New1";
                        UiScript.Click(p.cmdOK);
                    }),
                    CloseUnregisteredNotice))
                {
                    Assert.True(login.login("GL"), login.ErrDescript);
                }
                login.ShutDown();
                // After the change, the old password no longer signs in.
                Assert.False(NewLogin().login("GL", "demo", "demo", "localhost", "2026-03-15", "001", "WS-1"));
                // The new password does sign in.
                SessionTests.SignIn("demo", "Brand#New1", "001", "WS-1").ShutDown();

                // newuser signs in for the first time under a policy that demands a new password.
                login = NewLogin();
                // For a first login under the policy, cancelling the password form shows the
                // first-login message and returns to the dialog. Only the second submit, with a
                // new password set, signs in.
                using (new UiScript(
                    Fill("localhost", "newuser", "welcome"),
                    Choose(null),
                    Press("cmdSubmit"),
                    UiScript.On<FrmPassword>(p => p.DialogResult = DialogResult.Cancel),
                    UiScript.Answer(Message("U8.AA.LoginBO.ModPwdFirstLogin"), DialogResult.OK),
                    Press("cmdSubmit"),
                    UiScript.On<FrmPassword>(p =>
                    {
                        p.txtConfirm.Text = p.txtNew.Text = "First#Login1";
                        UiScript.Click(p.cmdOK);
                    }),
                    CloseUnregisteredNotice))
                {
                    Assert.True(login.login("GL"), login.ErrDescript);
                }
                login.ShutDown();
                SessionTests.SignIn("newuser", "First#Login1", "001", "WS-1").ShutDown();
            }
            finally
            {
                SessionTests.ResetServer();
            }
        }

        [Fact]
        public void Dialog_ReloadsCaptionsInTheChosenLanguage()
        {
            string[] zh = null, en = null;
            clsLogin login = NewLogin();
            using (new UiScript(
                UiScript.On<FrmLogin>(f =>
                {
                    ComboBox cultures = (ComboBox)f.Controls["cboCultures"];
                    // The index comes from the list of installed UI cultures, so zh-CN must be
                    // installed. Changing the selection relabels the form at once, before its
                    // captions are read.
                    cultures.SelectedIndex = U8CultureInfoX.GetInstalledUICulture().IndexOf("zh-CN");
                    zh = new[] { f.Text, f.Controls["pic"].Controls["label1"].Text, f.Controls["cmdSubmit"].Text };
                    // An empty user makes submit fail, and its message must already appear in
                    // Chinese.
                    f.txtUser.Text = string.Empty;
                }),
                Press("cmdSubmit"),
                UiScript.Answer("请输入操作员。", DialogResult.OK),
                UiScript.On<FrmLogin>(f =>
                {
                    ((ComboBox)f.Controls["cboCultures"]).SelectedIndex = U8CultureInfoX.GetInstalledUICulture().IndexOf("en-US");
                    en = new[] { f.Text, f.Controls["pic"].Controls["label1"].Text, f.Controls["cmdSubmit"].Text };
                }),
                Press("cmdCancel")))
            {
                // The result is not checked, because the script cancels and only the captured
                // captions matter.
                login.login("GL");
            }
            Assert.Equal(new[] { "登录", "应用服务器：", "确定" }, zh);
            Assert.Equal(new[] { "Sign In", "Server:", "OK" }, en);
        }

        [Fact]
        public void Dialog_ListsTheServersOfTheSettings()
        {
            object[] servers = null;
            using (new UiScript(
                UiScript.On<FrmLogin>(f =>
                {
                    // Opening the server list fills it from the settings; with the test settings,
                    // localhost is the only entry.
                    UiScript.Raise(f.cboDomains, "OnDropDown");
                    servers = f.cboDomains.Items.Cast<object>().ToArray();
                }),
                Press("cmdCancel")))
            {
                NewLogin().login("GL");
            }
            Assert.Equal(new object[] { "localhost" }, servers);
        }
    }
}
