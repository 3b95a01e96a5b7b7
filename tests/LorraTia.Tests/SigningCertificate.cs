using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LorraTia.Tests
{
    /// <summary>The OAuth service's signing certificate for the test fixtures (016's, and 029's with 016).</summary>
    internal static class SigningCertificate
    {
        /// <summary>
        /// A self-signed RSA certificate with its key, as the base64 PFX the setting holds. Under Mono
        /// a fresh key now and then loads back without its private key (as 016 loads it): then another is made.
        /// </summary>
        public static byte[] MakePfx(string password, string name)
        {
            byte[] bytes;
            do bytes = MakeOnePfx(password, name);
            while (!new X509Certificate2(bytes, password).HasPrivateKey);
            return bytes;
        }

        private static byte[] MakeOnePfx(string password, string name)
        {
            var rsa = new RSACryptoServiceProvider(2048);
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 1, 6, 0, 8 },
                IssuerName = "CN=" + name,
                SubjectName = "CN=" + name,
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddDays(30),
                SubjectPublicKey = rsa,
                Hash = "SHA256",
            };
            var pfx = new Mono.Security.X509.PKCS12 { Password = password };
            pfx.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
            pfx.AddPkcs8ShroudedKeyBag(rsa);
            return pfx.GetBytes();
        }
    }
}
