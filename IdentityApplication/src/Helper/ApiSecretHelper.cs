using System.Security.Cryptography;

namespace Identity.Application.Helper
{
    /// <summary>
    /// Helper class for generating and validating Machine API secrets using BCrypt.
    /// </summary>
    public class ApiSecretHelper
    {
        /// <summary>
        /// Cost 12 means 2^12 rounds, and each step up doubles hashing time. Each hash stores its
        /// own cost, so existing hashes still verify after a change.
        /// </summary>
        private const int BcryptWorkFactor = 12;

        /// <summary>
        /// Hashes a plain-text secret using BCrypt.
        /// </summary>
        /// <param name="secret">The plain-text secret to hash.</param>
        /// <returns>The BCrypt hash of the secret.</returns>
        public string HashSecret(string secret)
        {
            return BCrypt.Net.BCrypt.HashPassword(secret, BcryptWorkFactor);
        }

        /// <summary>
        /// Verifies a plain-text secret against a stored BCrypt hash.
        /// </summary>
        /// <param name="secret">The plain-text secret to verify.</param>
        /// <param name="secretHash">The stored BCrypt hash to verify against.</param>
        /// <returns>True if the secret matches the hash; otherwise, false.</returns>
        public bool VerifySecret(string secret, string secretHash)
        {
            try
            {
                // A malformed or empty stored hash makes BCrypt throw. That case becomes false,
                // the same as a wrong secret.
                return BCrypt.Net.BCrypt.Verify(secret, secretHash);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Generates a new random API secret with the "wes_" prefix.
        /// </summary>
        /// <returns>A new random API secret.</returns>
        public string GenerateSecret()
        {
            const string prefix = "wes_";
            var randomPart = GenerateRandomString(32);
            // The result is 36 characters: the 4-character prefix plus 32 random ones.
            return $"{prefix}{randomPart}";
        }

        private string GenerateRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

            // Use cryptographic random number generator
            var randomBytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }

            var result = new char[length];
            for (int i = 0; i < length; i++)
            {
                // Each byte (0–255) is reduced modulo the 62-character alphabet. For example, byte
                // 200 gives 200 % 62 = 14, which is 'O'.
                result[i] = chars[randomBytes[i] % chars.Length];
            }

            return new string(result);
        }
    }
}
