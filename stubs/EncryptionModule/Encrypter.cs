// Stand-in for EncryptionModule.dll (outside code shared by the web console and the proxy engine): only the
// member the console calls, EncryptionModule.Encrypter.Encrypt(string). The text is encrypted with the
// machine's data protection key (DPAPI, machine scope), so that a service of the same machine can decrypt it,
// and returned as Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionModule
{
    public static class Encrypter
    {
        public static string Encrypt(string text)
        {
            byte[] encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encrypted);
        }
    }
}
