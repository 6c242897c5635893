// Stand-in for the patch check: it compares this client's patch level (PatchLevel in
// Login.settings) with that of the login server stand-in (PatchLevel in LoginServer.xml).
using System;
using System.IO;
using System.Xml;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace UFIDA.U8.Spus.SpInfo
{
    public class ClientSpCollector
    {
        /// <summary>
        /// Whether the client is at the server's patch level.
        /// </summary>
        public bool IsSynchronous()
        {
            XmlDocument server = new XmlDocument();
            server.Load(Path.Combine(new U8SystemInfo().CurrentInsPath(), "LoginServer.xml"));
            return server.DocumentElement.GetAttribute("PatchLevel") == U8SystemInfo.Setting("PatchLevel");
        }
    }
}
