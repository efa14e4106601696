/*
 * Encrypts and decrypts whole files with a password. Both directions derive a 32-byte AES key and
 * a separate 32-byte HMAC-SHA256 key from the password and a per-file random salt. Encryption
 * writes salt, IV and ciphertext, then an HMAC over those three. Decryption checks that HMAC
 * before it decrypts anything, so a wrong password shows up as a MAC mismatch rather than as
 * garbage output.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace 猫娘
{
    /// <summary>
    /// 存档加密：AES-CBC，密钥由密码经 PBKDF2 派生。文件格式：16 字节盐 + 16 字节 IV + 密文 + 32 字节 HMAC。
    /// 密码错误或文件损坏时抛出 CryptoHelpException。
    /// </summary>
    public static class CryptoHelp
    {
        /// <summary>
        /// Byte sizes of the salt and IV header fields and of the trailing MAC; MacSize equals the
        /// SHA-256 output length.
        /// </summary>
        private const int SaltSize = 16, IvSize = 16, MacSize = 32;

        private static void DeriveKeys(string password, byte[] salt, out byte[] encKey, out byte[] macKey)
        {
            // 10000 iterations. Consecutive GetBytes calls continue one stream, so encKey is the
            // first 32 bytes and macKey the next 32; changing the count, the salt or this order
            // makes existing files unreadable.
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                encKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }

        public static void EncryptFile(string inFile, string outFile, string password)
        {
            byte[] plain = File.ReadAllBytes(inFile);
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            DeriveKeys(password, salt, out byte[] encKey, out byte[] macKey);
            using (var aes = Aes.Create())
            {
                aes.Key = encKey;
                // A fresh random IV for each file, stored right after the salt.
                aes.GenerateIV();
                byte[] cipher;
                using (var enc = aes.CreateEncryptor())
                    cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, SaltSize);
                    ms.Write(aes.IV, 0, IvSize);
                    ms.Write(cipher, 0, cipher.Length);
                    // body is taken before the MAC is appended to the same stream, so the MAC
                    // covers only salt, IV and ciphertext.
                    byte[] body = ms.ToArray();
                    byte[] mac;
                    using (var h = new HMACSHA256(macKey)) mac = h.ComputeHash(body);
                    ms.Write(mac, 0, MacSize);
                    File.WriteAllBytes(outFile, ms.ToArray());
                }
            }
        }

        public static void DecryptFile(string inFile, string outFile, string password)
        {
            byte[] data = File.ReadAllBytes(inFile);
            // The minimum is the header plus one AES block (padded CBC output is never shorter)
            // plus the MAC: 16 + 16 + 16 + 32 = 80 bytes.
            if (data.Length < SaltSize + IvSize + 16 + MacSize)
                throw new CryptoHelpException("存档已损坏");
            byte[] salt = new byte[SaltSize], iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);
            DeriveKeys(password, salt, out byte[] encKey, out byte[] macKey);
            int bodyLen = data.Length - MacSize;
            byte[] mac;
            using (var h = new HMACSHA256(macKey)) mac = h.ComputeHash(data, 0, bodyLen);
            int diff = 0;
            // XORs every byte pair and ORs the results instead of stopping at the first
            // difference; diff stays zero only when all 32 bytes match.
            for (int i = 0; i < MacSize; i++) diff |= mac[i] ^ data[bodyLen + i];
            if (diff != 0) throw new CryptoHelpException("密码错误或存档已损坏");
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = encKey;
                    aes.IV = iv;
                    // The ciphertext spans offset 32 up to bodyLen; a padding failure is rethrown
                    // as CryptoHelpException by the catch below.
                    using (var dec = aes.CreateDecryptor())
                        File.WriteAllBytes(outFile, dec.TransformFinalBlock(data, SaltSize + IvSize, bodyLen - SaltSize - IvSize));
                }
            }
            catch (CryptographicException e) { throw new CryptoHelpException(e.Message); }
        }
    }
}
