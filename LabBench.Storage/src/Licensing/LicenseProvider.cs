/*
 * Keeps the verified licenses in a dictionary keyed by license key. They come from ".licx" files
 * in Location, from Install, or from a server at URL, and each one is checked against the given
 * public certificate before it is used. Initialize must run before TryRetrieve can find files that
 * are already on disk. Install adds a license and also saves it to Location, while Remove deletes
 * it from both. Download fetches and verifies a license but does not store it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace LabBench.Storage.Licensing
{
    public class LicenseProvider
    {
        private readonly X509Certificate2 publicKey;
        /// <summary>
        /// Keys are unique; Add replaces any earlier license that has the same key.
        /// </summary>
        private Dictionary<string, License> Licenses { get; } = new Dictionary<string, License>();

        public string URL { get; }
        public string Location { get; }


        public LicenseProvider(string location, string url, X509Certificate2 key)
        {
            Location = location;
            URL = url;
            publicKey = key;
        }

        /// <summary>
        /// Each file is handled on its own: an unsigned or invalid license, or any exception, is
        /// logged and only that file is skipped. If the directory is missing, it is created and no
        /// licenses are loaded.
        /// </summary>
        public void Initialize()
        {
            if (Directory.Exists(Location))
            {
                var files = Directory.GetFiles(Location, "*" + License.LicenseExtension);
                foreach (var file in files)
                {
                    try
                    {
                        LabBench.Interface.Log.Debug("Loading license: {0}", file);
                        var license = License.Load(file);
                        // License.Load returns null only for a missing file, which cannot happen
                        // for a file just listed, but an unparseable file throws and ends up in
                        // the catch below.
                        LabBench.Interface.Log.Debug("Examining: {0} [Signed: {1} ]", license.Key, license.IsSigned);
                        if (license.IsSigned)
                        {
                            if (license.Verify(publicKey))
                            {
                                Add(license);
                            }
                            else
                            {
                                LabBench.Interface.Log.Error("Discarding license [ key: {0} ] as its signature is invalid", license.Key);
                            }
                        }
                        else
                        {
                            LabBench.Interface.Log.Error("Discarding license [ key: {0} ] as it is not signed", license.Key);
                        }
                    }
                    catch (Exception e)
                    {
                        LabBench.Interface.Log.Error("Exception [ {0} ] {1}", e.GetType().ToString(), e.Message);
                    }
                }

            }
            else
            {
                Directory.CreateDirectory(Location);
                LabBench.Interface.Log.Debug("License Directory {0} created", Location);
            }
        }

        public static bool TryLoad(string identify, out License license)
        {
            // TryLoad looks for "identify.licx" in the current directory, not in Location. It is
            // static, does not verify the signature and does not add the license.
            var filename = License.CreateFilename("", identify);

            license = null;
            try
            {
                if (File.Exists(filename))
                {
                    license = License.Load(filename);
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }


        public bool TryDownload(string identity, out License license)
        {
            license = null;
            try
            {
                // Only an exception gives false. A download whose signature fails verification
                // gives true with a null license.
                license = Download(identity);
                return true;
            }
            catch
            {

            }
            return false;
        }

        public bool TryRetrieve(string key, out License license)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            license = null;
            if (Licenses.ContainsKey(key))
            {
                license = Licenses[key];
                return true;
            }
            return false;
        }

        public void Remove(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            // The file is deleted from Location using the license's own key. A key that is not in
            // the dictionary does nothing.
            if (TryRetrieve(key, out var license)) { Licenses.Remove(key); File.Delete(license.CreateFilename(Location)); }
        }


        public bool Install(License license)
        {
            var install = false;

            if (license == null) throw new ArgumentNullException(nameof(license));

            // Unsigned licenses fail Verify and are therefore rejected. An accepted license is
            // added before it is saved, so a failed save leaves it in memory anyway.
            if (license.Verify(publicKey))
            {
                Add(license);
                license.Save(license.CreateFilename(Location));
                install = true;
            }
            else
            {
                Interface.Log.Error("License [ key: {0} ] has an invalid signature", license.Key);
            }

            return install;
        }

        public License Download(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            using (var wc = new WebClient())
            {
                var url = URL + License.CreateFilename("", key);
                // The random GUID query string makes each request URL unique, so a cached copy of
                // the file is not returned.
                var xml = wc.DownloadData($"{url}?{Guid.NewGuid()}");

                var license = License.Load(xml);

                // Returns null instead of throwing when the signature does not verify.
                return license.Verify(publicKey) ? license : null;
            }
        }

        private void Add(License license)
        {
            if (license == null) throw new ArgumentNullException(nameof(license));

            if (Licenses.ContainsKey(license.Key))
            {
                Licenses[license.Key] = license;
                Interface.Log.Debug("License [ {0} ] replaced", license.Key);
            }
            else
            {
                Licenses.Add(license.Key, license);
                Interface.Log.Debug("License [ {0} ] added", license.Key);
            }
        }
    }
}
