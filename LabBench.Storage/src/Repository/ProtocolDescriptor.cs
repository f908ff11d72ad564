/*
 * Describes one protocol entry of a repository index, read from XML attributes, and builds URIs to
 * its files. Each URI is made in two steps: the repository base URI is joined with Location, then
 * that result is joined with a file name. File URIs are joined as local paths, while http and
 * https use relative URI resolution; any other scheme throws InvalidOperationException.
 */
using LabBench.Interface;
using System;
using System.IO;
using System.Xml.Serialization;

namespace LabBench.Storage.Repository
{
    public class ProtocolDescriptor : IIdentifiable
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("location")]
        public string Location { get; set; }

        [XmlAttribute("protocol")]
        public string Protocol { get; set; }

        [XmlAttribute("category")]
        public string Category { get; set; }

        private Uri CreateUri(Uri location, string itemName)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));

            switch (location.Scheme)
            {
                case "file":
                    return new Uri(Path.Combine(location.LocalPath, itemName));

                case "http":
                case "https":
                    return new Uri(location, itemName);

                default:
                    throw new InvalidOperationException(
                        $"Unsupported URI scheme: {location.Scheme}");
            }
        }

        /// <summary>
        /// There is no null check on baseUri here; CreateUri raises ArgumentNullException for it
        /// instead.
        /// </summary>
        public Uri GetProtocolUri(Uri baseUri)
        {
            Uri uri = CreateUri(baseUri, Location);
            return CreateUri(uri, Protocol);
        }

        public Uri GetReadmeUri(Uri baseUri)
        {
            if (baseUri == null) throw new ArgumentNullException(nameof(baseUri));

            Uri uri = CreateUri(baseUri, Location);
            return CreateUri(uri, "README.md");
        }

        public Uri GetAssetUri(Uri baseUri, string asset)
        {
            if (baseUri == null) throw new ArgumentNullException(nameof(baseUri));
            if (string.IsNullOrEmpty(asset)) throw new ArgumentNullException(nameof(asset));

            Uri uri = CreateUri(baseUri, Location);
            return CreateUri(uri, asset);
        }

    }

}
