using System;
using System.Security.Cryptography;
using System.Text;

namespace JalnoVio.Authentication
{
    /// <summary>
    /// The password actions class contains methods for ecrypting incoming string
    /// passwords.
    /// </summary>
    public class PasswordActions
    {
        /// <summary>
        /// Encrypts password before it is written to the database or
        /// hashes it before it is compared against the current users
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public string EncryptPassword(string password)
        {
            MD5 provider = new MD5CryptoServiceProvider();
            byte[] pswdBytes;

            pswdBytes = System.Text.Encoding.Default.GetBytes(password);
            byte[] data = provider.ComputeHash(pswdBytes);

            // The hash is written as uppercase hex pairs joined by dashes, so 16 bytes become 47
            // characters. Stored passwords must use this same form for logins to match.
            return BitConverter.ToString(data);
        }
    }
}
