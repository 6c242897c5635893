using System;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace selsaro.VariousTech.security.CommonLib
{
    /// <summary>
    /// Makes the client of the identity device that an authentication mode uses.
    /// </summary>
    public class IdentityCertificateCreator
    {
        public object CreateInstance(AuthenticationMode mode, bool cache)
        {
            throw new NotImplementedException();
        }
    }
}
