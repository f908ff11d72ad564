using System.Security.Cryptography;

namespace LabBench.Storage
{
    public static class Password
    {
        /// <summary>
        /// Sizes are in bytes. 24 salt bytes give a 32-character Base64 string, and 48 hash bytes
        /// give a 64-character one.
        /// </summary>
        private const int SaltSize = 24;
        private const int HashSize = 48;
        /// <summary>
        /// Changing Iterations, HashSize or the SHA256 choice makes every previously stored hash
        /// stop matching.
        /// </summary>
        private const int Iterations = 10000;

        /// <summary>
        /// Computes a salt using the RNGCryptoServiceProvider. The computed salt size is 24 bytes.
        /// </summary>
        /// <returns>The computed salt</returns>
        public static string GenerateSalt()
        {
            using (var provider = new RNGCryptoServiceProvider())
            {
                var saltBytes = new byte[SaltSize];
                provider.GetBytes(saltBytes);

                return System.Convert.ToBase64String(saltBytes);
            }
        }

        /// <summary>
        /// Computes the hash value for the sepcified password. The hash function 
        /// uses the Rfc2898DeriveBytes algorithm. 
        /// </summary>
        public static string Hash(string salt, string password)
        {
            // The salt must be a Base64 string such as GenerateSalt returns; any other text throws
            // FormatException.
            var saltBytes = System.Convert.FromBase64String(salt);

            using (var rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, saltBytes, Iterations, HashAlgorithmName.SHA256))
            {
                var hashBytes = rfc2898DeriveBytes.GetBytes(HashSize);

                return System.Convert.ToBase64String(hashBytes);
            }
        }
    }
}
