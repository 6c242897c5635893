/*
 * Covers clsLogin helpers that need no sign-in: parsing connection strings, rating password
 * strength, one-way password encoding, and the shared symmetric cipher in Cryptography. The
 * assembly attribute runs every test class in this assembly one after another. This matters
 * because tests swap static state such as Cryptography.symm and the thread's UI culture, and they
 * drive the same scripted dialogs.
 */
using System;
using Xunit;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using selsaro.VariousTech.securityAndCreditIdentity;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Authentication.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GetDBServerInfo_ReadsUserAndPasswordConnection()
        {
            // The password is quoted and holds a semicolon, so it must come back whole rather than
            // cut at the semicolon.
            IDBServerInfo info = new clsLogin().GetDBServerInfo("data source=srv1;user id=sa;password=\"p;w\";initial catalog=UFDATA_001_2026;Connect Timeout=30");

            Assert.Equal("srv1", info.ServerName);
            Assert.Equal("UFDATA_001_2026", info.DataBaseName);
            Assert.Equal(30, info.ConnectTimeout);
            Assert.False(info.UseTrusted);
            Assert.Equal("sa", info.UserName);
            Assert.Equal("p;w", info.Password);
        }

        [Fact]
        public void GetDBServerInfo_ReadsIntegratedSecurityConnection()
        {
            // Integrated security sets UseTrusted and leaves UserName null, and the extra Pooling
            // key does not disturb the other values.
            IDBServerInfo info = new clsLogin().GetDBServerInfo("data source=srv2;integrated security=SSPI;initial catalog=UFSystem;Connect Timeout=15;Pooling=false");

            Assert.Equal("srv2", info.ServerName);
            Assert.Equal("UFSystem", info.DataBaseName);
            Assert.Equal(15, info.ConnectTimeout);
            Assert.True(info.UseTrusted);
            Assert.Null(info.UserName);
        }

        [Fact]
        public void GetPwdSecurityLevel_RatesMixedLongPasswordAboveShortPlainOne()
        {
            clsLogin login = new clsLogin();

            int weak = login.GetPwdSecurityLevel("abc");
            int strong = login.GetPwdSecurityLevel("Tr0ub4dor&3x");

            // The exact scores pin the current rating formula, so any change to its weights breaks
            // these numbers. A null password must throw exactly Exception, since Assert.Throws
            // does not accept subclasses.
            Assert.Equal(14, weak);
            Assert.Equal(78, strong);
            Assert.Throws<Exception>(() => login.GetPwdSecurityLevel(null));
        }

        [Fact]
        public void EnPassWord_IsOneWayAndRepeatable()
        {
            clsLogin login = new clsLogin();

            // The encoding is deterministic and case-sensitive: the same input gives the same
            // output, and a change of case gives a different one.
            string once = login.EnPassWord("secret");

            Assert.Equal(once, login.EnPassWord("secret"));
            Assert.NotEqual("secret", once);
            Assert.NotEqual(once, login.EnPassWord("Secret"));
        }

        [Fact]
        public void Cryptography_IsNullWithoutCipherAndRoundTripsWithOne()
        {
            SymmetricCryptography saved = Cryptography.symm;
            try
            {
                // With no cipher set, both directions return null instead of throwing.
                Cryptography.symm = null;
                Assert.Null(Cryptography.EncryptString("text"));
                Assert.Null(Cryptography.DecryptString(new byte[] { 1, 2 }));

                byte[] key = null;
                byte[] iv = null;
                // GenerateKey fills key and IV from the seed through the ref arrays. A fresh GUID
                // gives a new pair on every run.
                CommonAPI.GenerateKey(Guid.NewGuid().ToString(), ref key, ref iv, SymmetricProvider.TripleDES);
                Cryptography.symm = new SymmetricCryptography(SymmetricProvider.TripleDES);
                Cryptography.symm.Key = key;
                Cryptography.symm.IV = iv;

                // The string overloads must round-trip non-ASCII text, and the byte overloads must
                // round-trip raw bytes.
                string cipherText = Cryptography.EncryptString("账套 001");
                Assert.NotEqual("账套 001", cipherText);
                Assert.Equal("账套 001", Cryptography.DecryptString(cipherText));
                Assert.Equal(new byte[] { 7, 8, 9 }, Cryptography.DecryptString(Cryptography.EncryptString(new byte[] { 7, 8, 9 })));
            }
            finally
            {
                // The cipher that was in place before the test is restored so that other tests are
                // not affected.
                Cryptography.symm = saved;
            }
        }

        [Fact]
        public void GetAppConnstring_IsObsolete()
        {
            // getAppConnstring always throws a plain Exception whose message contains the word
            // obsolete.
            Exception e = Assert.Throws<Exception>(() => new clsLogin().getAppConnstring("token", "GL"));
            Assert.Contains("obsolete", e.Message);
        }
    }
}
