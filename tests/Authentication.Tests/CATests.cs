/*
 * Checks the PIN check for certificate users, both by calling ValidateSignedData directly and
 * through the PIN form that the login dialog and the lock screen open. Each test signs in, either
 * through SessionTests.SignIn or through a scripted dialog. The UiScript steps are given in the
 * order the forms are expected to appear. The finally blocks shut the session down even when an
 * assertion fails.
 */
using System;
using System.Windows.Forms;
using Xunit;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using selsaro.VariousTech.securityAndCreditIdentity;
using UFIDA.U8.Framework.Login.UIForm;
using UFIDA.U8.Framework.LoginPlugInterface;

namespace Authentication.Tests
{
    /// <summary>
    /// Certificate users: the PIN of the device, checked by the login server.
    /// </summary>
    public class CATests
    {
        /// <summary>
        /// Requires validate to throw CustomError carrying resId. Its message only has to begin
        /// with that resource's localized text, so detail appended after the text does not fail the
        /// check.
        /// </summary>
        private static void AssertRefused(Action validate, string resId)
        {
            CustomError e = Assert.Throws<CustomError>(validate);
            Assert.Equal(resId, e.ResourceID);
            Assert.StartsWith(CommonFunction.CallU8ResService().GetResString(resId), e.Message);
        }

        /// <summary>
        /// Builds a UI step for the open PIN form that types the given PIN and clicks OK, as a
        /// person would.
        /// </summary>
        private static Func<bool> EnterPin(string pin)
        {
            return UiScript.On<FrmCAPin>(f =>
            {
                f.txtPin.Text = pin;
                UiScript.Click(f.cmdOK);
            });
        }

        [Fact]
        public void ValidateSignedData_AcceptsOnlyTheRightPin()
        {
            clsLogin login = SessionTests.SignIn("causer", "capass", "001", "WS-1");
            try
            {
                UserData info = login.GetLoginInfo();
                // The account must be in authentication mode 2 for the PIN checks below to mean
                // anything.
                Assert.Equal(2, info.AuthenMode);

                // The right PIN must return without throwing; any exception fails the test.
                login.ValidateSignedData(info, "246810");

                // An empty PIN is refused with its own resource ID, kept apart from a wrong PIN.
                AssertRefused(() => login.ValidateSignedData(info, ""), "U8.AA.LoginBO.CASignUserPINNull");
                AssertRefused(() => login.ValidateSignedData(info, "135790"), "U8.AA.LoginBO.CASignUserPinWrong");
                // This record carries the signed-in session's uuid and mode 2 but names another
                // user, so a valid session alone is shown not to pass the check.
                UserData noCertificate = new UserData();
                noCertificate.UserId = "demo";
                noCertificate.AuthenMode = 2;
                noCertificate.uuid = info.uuid;
                AssertRefused(() => login.ValidateSignedData(noCertificate, "246810"), "U8.AA.LoginBO.CASignUserNotExist");
                // The SignedDataContext overload is given a Base64 signature of 32 zero bytes and
                // must refuse it as invalid.
                SignedDataContext forged = new SignedDataContext();
                forged.SignData = Convert.ToBase64String(new byte[32]);
                AssertRefused(() => login.ValidateSignedData(info, forged), "U8.AA.LoginBO.CASignInvalid");
            }
            finally
            {
                login.ShutDown();
            }
        }

        [Fact]
        public void Dialog_AsksCertificateUserForPin()
        {
            clsLogin login = new clsLogin();
            login.LanguageID = "en-US";
            // Cancelling the first PIN prompt must leave the login dialog open, because the script
            // submits again and only the second prompt gets the right PIN.
            using (new UiScript(
                LoginDialogTests.Fill("localhost", "causer", "capass"),
                LoginDialogTests.Choose(null),
                LoginDialogTests.Press("cmdSubmit"),
                UiScript.On<FrmCAPin>(f => f.DialogResult = DialogResult.Cancel),
                LoginDialogTests.Press("cmdSubmit"),
                EnterPin("246810"),
                LoginDialogTests.CloseUnregisteredNotice))
            {
                // ErrDescript becomes the failure message when login returns false.
                Assert.True(login.login("GL"), login.ErrDescript);
            }
            Assert.Equal("causer", login.GetLoginInfo().UserId);
            login.ShutDown();
        }

        [Fact]
        public void LockedScreen_StaysLockedUntilTheRightPin()
        {
            clsLogin login = SessionTests.SignIn("causer", "capass", "001", "WS-1");
            try
            {
                // After a wrong PIN, the wrong-PIN message is acknowledged. Cancelling the next
                // prompt must not unlock, since one more prompt is still expected, and
                // LockedScreen returns only after the right PIN.
                using (new UiScript(
                    EnterPin("000000"),
                    UiScript.Answer(CommonFunction.CallU8ResService().GetResString("U8.AA.LoginBO.CASignUserPinWrong"), DialogResult.OK),
                    UiScript.On<FrmCAPin>(f => f.DialogResult = DialogResult.Cancel),
                    EnterPin("246810")))
                {
                    login.LockedScreen(null);
                }
            }
            finally
            {
                login.ShutDown();
            }
        }
    }
}
