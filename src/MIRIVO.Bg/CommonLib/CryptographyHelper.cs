/*
 * Packs a command and its content into a ValueSet as two separately RSA-OAEP encrypted Base64
 * strings under "Command" and "Content", and unpacks them with the private key of the same pair.
 * Each call builds a new provider from the key XML.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Windows.Foundation.Collections;

namespace MIRIVO.Bg.CommonLib
{
    public static class CryptographyHelper
    {
        public static ValueSet EncryptCommand(string command, string content, string publicKeyXml)
        {
            var rsa = Rsa(publicKeyXml);
            // OAEP caps each plaintext at the key size less 42 bytes, which is 86 UTF-8 bytes for
            // a 1024-bit key; longer text throws.
            Func<string, string> encrypt = text => Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
            return new ValueSet { { "Command", encrypt(command) }, { "Content", encrypt(content) } };
        }

        public static KeyValuePair<string, string> DecryptCommand(ValueSet message, string privateKeyXml)
        {
            var rsa = Rsa(privateKeyXml);
            Func<string, string> decrypt = key => Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String((string)message[key]), true));
            return new KeyValuePair<string, string>(decrypt("Command"), decrypt("Content"));
        }

        private static RSACryptoServiceProvider Rsa(string keyXml)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(keyXml);
            return rsa;
        }
    }
}
