/*
 * Turns passwords into salted PBKDF2 values for storage and checks a typed password against a
 * stored value. Hash draws a random salt, and Check reads it back from the front of the decoded
 * value. Both derive the hash through Derive, so the salt length, hash length and iteration count
 * must stay unchanged for earlier stored values to keep matching.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace CommunityBackend.Tool
{
    /// <summary>
    /// 密码的保存和核对。保存的是16字节盐加20字节PBKDF2哈希的Base64，共48个字符，不超过密码列的50个字符。
    /// </summary>
    public static class PasswordTool
    {
        const int SaltLen = 16;
        const int HashLen = 20;

        /// <summary>
        /// 生成要保存的密码哈希
        /// </summary>
        public static String Hash(String password)
        {
            byte[] salt = new byte[SaltLen];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }
            return Convert.ToBase64String(salt.Concat(Derive(password, salt)).ToArray());
        }

        /// <summary>
        /// 核对密码。保存的值不是哈希时（新用户的占位密码），按原样比较。
        /// </summary>
        public static bool Check(String stored, String password)
        {
            byte[] bytes = null;
            try
            {
                bytes = Convert.FromBase64String(stored ?? "");
            }
            catch (FormatException)
            {
            }
            // A null value, or any value that is not Base64 of exactly 36 bytes, takes the plain
            // comparison; a null stored value never matches.
            if (bytes == null || bytes.Length != SaltLen + HashLen)
                return stored != null && stored == password;
            return Derive(password, bytes.Take(SaltLen).ToArray()).SequenceEqual(bytes.Skip(SaltLen));
        }

        static byte[] Derive(String password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return pbkdf2.GetBytes(HashLen);
            }
        }
    }
}
