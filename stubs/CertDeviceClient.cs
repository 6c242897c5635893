// Stand-in for the certificate device and its client. It holds the certificates of the users
// that have one in the login server stand-in's data (User/@Certificate, opened by User/@CertPin)
// and signs with them: the signature is the HMAC-SHA256 of "user|data" under the certificate's key.
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using selsaro.VariousTech.securityAndCreditIdentity;
using UFIDA.U8.Framework.LoginPlugInterface;

namespace selsaro.VariousTech.security.CommonLib
{
    public class CertDeviceClient : ICertCAIdentityClient
    {
        /// <summary>
        /// The signature of the data with the certificate key.
        /// </summary>
        internal static string Sign(string certificate, string userId, string data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Convert.FromBase64String(certificate)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(userId + "|" + data)));
            }
        }

        public SignDataResult GetSignedData(string userId, string pin, string extraInfo, ref SignedDataContext signedData)
        {
            if (pin == null || pin.Length == 0)
            {
                return SignDataResult.CAUserPINNull;
            }
            XmlDocument device = new XmlDocument();
            device.Load(Path.Combine(new U8SystemInfo().CurrentInsPath(), "LoginServer.xml"));
            XmlElement user = null;
            foreach (XmlElement node in device.DocumentElement.SelectNodes("User[@Certificate]"))
            {
                if (string.Compare(node.GetAttribute("Id"), userId, true) == 0)
                    user = node;
            }
            if (user == null)
            {
                return SignDataResult.CAUserNotExist;
            }
            if (user.GetAttribute("CertPin") != new SecurityPolicy().EnPassWord(pin))
            {
                return SignDataResult.WrongPin;
            }
            signedData.SignData = Sign(user.GetAttribute("Certificate"), user.GetAttribute("Id"), extraInfo);
            return SignDataResult.Success;
        }
    }
}
