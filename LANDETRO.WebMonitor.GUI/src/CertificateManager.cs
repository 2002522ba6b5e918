// The web console's certificate helper for HTTPS inspection: creates a self-signed CA certificate
// (written here as plain DER, since Mono lacks CertificateRequest), imports one from a .pfx/.cer
// file and exports it. Certificates travel as PKCS#12 bytes holding the private key.
namespace LandeTroCertificateManager
{
    using System;
    using System.Collections.Generic;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public static class CertificateManager
    {
        /// <summary>
        /// A new 2048-bit RSA key and a CA certificate signed by it (SHA-256), subject and issuer
        /// both the given distinguished name, e.g. CN="Name"; returned as PKCS#12 bytes.
        /// </summary>
        public static byte[] CreateCACertificate(string subject, DateTime validFrom, DateTime validTo)
        {
            RSACryptoServiceProvider rsa;
            RSAParameters key;
            do
            {
                rsa = new RSACryptoServiceProvider(2048);
                key = rsa.ExportParameters(true);
            }
            // Mono pads the private values to full length and then leaves the key out of the
            // PKCS#12 export when one of them starts with a zero byte, so such a key is replaced.
            while (key.D[0] == 0 || key.P[0] == 0 || key.Q[0] == 0 || key.DP[0] == 0 || key.DQ[0] == 0 || key.InverseQ[0] == 0);
            byte[] name = new X500DistinguishedName(subject).RawData;
            byte[] sigAlg = Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B), Der(0x05));
            byte[] serial = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(serial);
            serial[0] &= 0x7F;

            byte[] tbs = Der(0x30,
                Der(0xA0, Der(0x02, 0x02)),
                Der(0x02, serial),
                sigAlg,
                name,
                Der(0x30, Time(validFrom), Time(validTo)),
                name,
                Der(0x30,
                    Der(0x30, Der(0x06, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01), Der(0x05)),
                    Der(0x03, Concat(new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))))),
                Der(0xA3, Der(0x30,
                    // basicConstraints (critical): CA
                    Der(0x30, Der(0x06, 0x55, 0x1D, 0x13), Der(0x01, 0xFF), Der(0x04, Der(0x30, Der(0x01, 0xFF)))),
                    // keyUsage (critical): keyCertSign, cRLSign
                    Der(0x30, Der(0x06, 0x55, 0x1D, 0x0F), Der(0x01, 0xFF), Der(0x04, Der(0x03, 0x01, 0x06))))));

            byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            byte[] der = Der(0x30, tbs, sigAlg, Der(0x03, Concat(new byte[] { 0 }, signature)));

            X509Certificate2 cert = new X509Certificate2(der);
            return cert.CopyWithPrivateKey(rsa).Export(X509ContentType.Pfx, "");
        }

        /// <summary>
        /// Reads a certificate file (PKCS#12 with its password, or null for none) and returns it as
        /// PKCS#12 bytes.
        /// </summary>
        public static byte[] ImportCACertificate(string path, SecureString password)
        {
            X509Certificate2 cert = new X509Certificate2(path, password, X509KeyStorageFlags.Exportable);
            return cert.Export(X509ContentType.Pfx, "");
        }

        /// <summary>
        /// The stored certificate in the asked format (Cert: DER without key; Pfx: with key).
        /// </summary>
        public static byte[] ExportCACertificate(byte[] certificate, X509ContentType type)
        {
            X509Certificate2 cert = new X509Certificate2(certificate, (string)null, X509KeyStorageFlags.Exportable);
            return cert.Export(type, "");
        }

        private static byte[] Time(DateTime time)
        {
            time = time.ToUniversalTime();
            // RFC 5280: UTCTime up to 2049, GeneralizedTime from 2050.
            if (time.Year < 2050)
                return Der(0x17, System.Text.Encoding.ASCII.GetBytes(time.ToString("yyMMddHHmmss") + "Z"));
            return Der(0x18, System.Text.Encoding.ASCII.GetBytes(time.ToString("yyyyMMddHHmmss") + "Z"));
        }

        private static byte[] Integer(byte[] value)
        {
            return Der(0x02, (value[0] & 0x80) != 0 ? Concat(new byte[] { 0 }, value) : value);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] part in parts)
                all.AddRange(part);
            return all.ToArray();
        }

        /// <summary>One DER element: tag, length, then the contents (raw bytes or nested elements).</summary>
        private static byte[] Der(byte tag, params byte[] content)
        {
            List<byte> element = new List<byte> { tag };
            if (content.Length < 0x80)
                element.Add((byte)content.Length);
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length);
                Array.Reverse(length);
                int skip = 0;
                while (length[skip] == 0)
                    skip++;
                element.Add((byte)(0x80 | (4 - skip)));
                for (int i = skip; i < 4; i++)
                    element.Add(length[i]);
            }
            element.AddRange(content);
            return element.ToArray();
        }

        private static byte[] Der(byte tag, byte[] first, params byte[][] more)
        {
            return Der(tag, Concat(Concat(first), Concat(more)));
        }
    }
}
