using System;
using System.Security.Cryptography;
using System.Text;

namespace dorviVo.App.Utils
{
    public static class PasswordHelper
    {
        private const int ITERATIONS = 100000;
        private const int HASH_LENGTH = 32;

        /// <summary>
        /// Derives the stored password hash: PBKDF2 (HMAC-SHA256, 100000 iterations, 32 bytes) of the
        /// UTF-8 password, salted with the UTF-8 login name, as upper-case hex. The same login name and
        /// password always give the same hash, so login and user management compare it as it is.
        /// </summary>
        public static string CreatePwdHash(string loginName, string password)
        {
            var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty),
                Encoding.UTF8.GetBytes(loginName ?? string.Empty), ITERATIONS, HashAlgorithmName.SHA256, HASH_LENGTH);
            return Convert.ToHexString(hash);
        }
    }
}
