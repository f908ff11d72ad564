/*
 * A license key with an optional expiration, signed with RSA over SHA-1 and saved as an XML
 * ".licx" file. The signed text is the key followed by the expiration number, so the key and the
 * expiration are protected but the signature is not part of that text. Sign requires a certificate
 * holding an RSA private key; Verify checks the stored signature against a public certificate.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace LabBench.Storage.Licensing
{
    [XmlRoot("license")]
    public class License
    {
        [XmlIgnore]
        public const string LicenseExtension = ".licx";
        [XmlIgnore]
        public const string DeviceExtension = ".devx";


        public License()
        {
            Key = "";
            // An ExpirationTime of 0 means the license never expires; IsExpired treats any value
            // of 0 or less that way.
            ExpirationTime = 0;
        }

        public License(string key)
        {
            Key = key;
            ExpirationTime = 0;
        }

        public License(string key, DateTime expirationDate)
        {
            Key = key;
            // This is stored as a UTC Windows file time, which counts 100-nanosecond ticks, so it
            // is compared against time.ToFileTimeUtc() and not against ticks.
            ExpirationTime = expirationDate.ToFileTimeUtc();
        }

        public string CreateFilename(string basePath) => CreateFilename(basePath, Key);

        /// <summary>
        /// Key "abc" with basePath "lic" gives "lic\abc.licx"; an empty basePath gives the relative
        /// path "abc.licx".
        /// </summary>
        public static string CreateFilename(string basePath, string key) => Path.Combine(basePath, key + LicenseExtension);

        #region Attribute Mapped Fields

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("expiration")]
        public long ExpirationTime { get; set; }

        [XmlIgnore]
        public bool IsSigned => Signature != null && Signature.Length > 0;

        [XmlAttribute("signature")]
        public string Signature { get; set; } = string.Empty;

        #endregion

        #region Methods

        public bool IsExpired(DateTime time)
        {
            if (ExpirationTime > 0)
            {
                return ExpirationTime < time.ToFileTimeUtc();
            }
            else
                return false;

        }

        public void Sign(X509Certificate2 privateKey)
        {
            if (privateKey == null) throw new ArgumentNullException(nameof(privateKey));
            if (!privateKey.HasPrivateKey)
                throw new ArgumentException("invalid certificate", nameof(privateKey));

            // Only RSACryptoServiceProvider keys are accepted. A certificate whose private key
            // comes back as another RSA type throws, even if it is RSA.
            var key = privateKey.PrivateKey as RSACryptoServiceProvider;
            if (key != null)
            {
                // The data that gets signed is ToString(), for example "abc0" for key "abc" with
                // no expiration. Changing ToString would invalidate every signature issued so far.
                var data = Encoding.UTF8.GetBytes(ToString());

                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    Signature = Convert.ToBase64String(key.SignData(data, sha1));
                }
            }
            else
            {
                throw new ArgumentException("Key is not a RSACryptoServiceProvider");
            }
        }

        public bool Verify(X509Certificate2 publicKey)
        {
            if (publicKey == null) throw new ArgumentNullException(nameof(publicKey));
            // An unsigned license returns false without throwing. A signature that is not valid
            // base64 throws FormatException from Convert.FromBase64String.
            if (!IsSigned)
                return false;

            var key = publicKey.PublicKey.Key as RSACryptoServiceProvider;
            if (key != null)
            {
                var data = Encoding.UTF8.GetBytes(ToString());
                var signature = Convert.FromBase64String(Signature);
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    return key.VerifyData(data, sha1, signature);
                }
            }
            else
            {
                throw new ArgumentException("Key is not a RSACryptoServiceProvider");
            }
        }

    #endregion

        public override string ToString() => $"{Key}{ExpirationTime}";

        #region Load / Save

        /// <summary>
        /// A missing file gives null rather than an exception; callers that read members straight
        /// away will throw NullReferenceException.
        /// </summary>
        public static License Load(string filename) => File.Exists(filename) ? File.ReadAllText(filename).ToObject<License>() : null;
        public static License Load(byte[] data) => Encoding.UTF8.GetString(data).ToObject<License>();

        public void Save(string filename) => LocalStorage.SaveXML(filename, this);
        /// <summary>
        /// The empty base path writes "key.licx" into the process's current directory.
        /// </summary>
        public void Save() => Save(this.CreateFilename(""));

        #endregion
    }
}
