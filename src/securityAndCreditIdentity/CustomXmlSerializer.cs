using System;
using System.IO;
using System.Xml;
using System.Collections;
using SelsaRo.U8.Framework.LoginContext;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region CustomXmlSerializer
    /// <summary>
    /// The XML form in which user data carries a Hashtable of strings (an item element per entry)
    /// or an auditor (two attributes).
    /// </summary>
    public class CustomXmlSerializer
    {
        public static string Serialize(string rootName, object obj)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = CustomTypeAlias.CreateXmlWriter(sw);
            xtw.WriteStartElement(rootName);
            if (obj is _AuditorContext)
            {
                xtw.WriteAttributeString("AuditorId", ((_AuditorContext)obj).AuditorId);
                xtw.WriteAttributeString("AuditorName", ((_AuditorContext)obj).AuditorName);
            }
            else if (obj != null)
            {
                foreach (DictionaryEntry entry in (Hashtable)obj)
                {
                    xtw.WriteStartElement("item");
                    xtw.WriteAttributeString("key", Convert.ToString(entry.Key));
                    xtw.WriteAttributeString("value", Convert.ToString(entry.Value));
                    xtw.WriteEndElement();
                }
            }
            xtw.WriteEndElement();
            xtw.Close();
            return sw.ToString();
        }

        /// <summary>
        /// typeName "AuditorContext" gives an AuditorContext; any other a Hashtable.
        /// </summary>
        public static object Deserialize(string xml, string typeName)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            if (typeName == "AuditorContext")
            {
                AuditorContext auditor = new AuditorContext();
                auditor.AuditorId = doc.DocumentElement.GetAttribute("AuditorId");
                auditor.AuditorName = doc.DocumentElement.GetAttribute("AuditorName");
                return auditor;
            }
            Hashtable table = new Hashtable();
            foreach (XmlElement item in doc.DocumentElement.SelectNodes("item"))
            {
                table[item.GetAttribute("key")] = item.GetAttribute("value");
            }
            return table;
        }
    }
    #endregion

    #region CustomTypeAlias
    /// <summary>
    /// The XML readers and writers the library uses for its messages.
    /// </summary>
    public class CustomTypeAlias
    {
        public static XmlTextReader CreateXmlReader(TextReader reader)
        {
            return new XmlTextReader(reader);
        }

        public static XmlTextWriter CreateXmlWriter(TextWriter writer)
        {
            return new XmlTextWriter(writer);
        }
    }
    #endregion

    #region IsolatedStorageManage
    /// <summary>
    /// Keeps named files in the user's isolated storage.
    /// </summary>
    public class IsolatedStorageManage
    {
        public static void SaveStream(Stream stream, string name)
        {
            using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForAssembly())
            using (Stream file = store.CreateFile(name))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// Copies the file into the stream and rewinds it; a missing file throws.
        /// </summary>
        public static void ReadStream(Stream stream, string name)
        {
            using (System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForAssembly())
            using (Stream file = store.OpenFile(name, FileMode.Open, FileAccess.Read))
            {
                file.CopyTo(stream);
            }
            stream.Position = 0;
        }
    }
    #endregion

    #region TokenValidator
    /// <summary>
    /// Reads the session id out of a token the login server issued.
    /// </summary>
    public class TokenValidator
    {
        public string FailureReason = string.Empty;

        /// <summary>
        /// The SignedToken/@id of the token, or null with FailureReason set.
        /// </summary>
        public string ValidateRegistration(string token)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(token);
                XmlElement signed = (XmlElement)doc.SelectSingleNode("selsaro/SignedToken");
                if (signed == null || signed.GetAttribute("id").Length == 0)
                {
                    FailureReason = "NoSignedToken";
                    return null;
                }
                return signed.GetAttribute("id");
            }
            catch (XmlException)
            {
                FailureReason = "Malformed";
                return null;
            }
        }
    }
    #endregion
}
