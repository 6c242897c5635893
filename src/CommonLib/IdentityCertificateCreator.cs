using System;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace selsaro.VariousTech.security.CommonLib
{
    /// <summary>
    /// Makes the client of the identity device that an authentication mode uses.
    /// </summary>
    public class IdentityCertificateCreator
    {
        /// <summary>
        /// The certificate device's client for CAAuthen; cache is not used by it.
        /// </summary>
        public object CreateInstance(AuthenticationMode mode, bool cache)
        {
            return new CertDeviceClient();
        }
    }
}
