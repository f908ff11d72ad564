/*
 * Loads the embedded public-key certificate from the resources the first time it is requested, and
 * returns that same instance on every later call.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using LabBench.Storage.Properties;

namespace LabBench.Storage.Licensing
{
    public static class KeyStore
    {
        private static X509Certificate2 _publicKey;
        public static X509Certificate2 PublicKey
        {
            get {
                if (_publicKey == null)
                {
                    var key = Resources.PublicKey;
                    _publicKey = new X509Certificate2(key);
                }
                return _publicKey;
            }
        }
    }
}
