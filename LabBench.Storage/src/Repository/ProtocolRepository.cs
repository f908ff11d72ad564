/*
 * Reads a protocol repository, an XML index called "repository.xml" that lists protocol
 * descriptors and lives in a local folder or at an HTTP(S) address. Initialize finds and parses
 * the index and records where it came from. The Retrieve methods then check that a ProtocolID
 * belongs to this repository, find its descriptor, and fetch the protocol, readme or asset from
 * the URI that the descriptor builds from Location. DownloadText and DownloadData fetch content
 * for the file, http and https schemes, and any other scheme throws.
 */
using LabBench.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Xml.Serialization;

namespace LabBench.Storage.Repository
{
    [XmlRoot("repository")]
    public class ProtocolRepository : IIdentifiable
    {
        private const string RepositoryFileName = "repository.xml";

        [XmlIgnore]
        public string Location { get; set; }


        // Properties related to serialization
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlArray("protocols"), XmlArrayItem("protocol")]
        public List<ProtocolDescriptor> Protocols { get; } = new List<ProtocolDescriptor>();

        private static Uri CreateRepositoryUri(Uri location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));

            switch (location.Scheme)
            {
                case "file":
                    return new Uri(Path.Combine(location.LocalPath, RepositoryFileName));
                case "http":
                case "https":
                    return new Uri(location, RepositoryFileName);
                default:
                    throw new InvalidOperationException("Unsupported URI scheme: " + location.Scheme);
            }
        }

        public static ProtocolRepository Initialize(string location)
        {
            // A string that is not an absolute URI makes the Uri constructor throw before anything
            // is read.
            var uri = CreateRepositoryUri(new Uri(location));
            try
            {
                var xml = DownloadText(uri);
                var repository = xml.ToObject<ProtocolRepository>();
                // The location string as given is kept, not the computed index URI.
                repository.Location = location;
                return repository;

            }
            catch (FileNotFoundException)
            {

                // Only a missing index file under the file scheme is turned into ArgumentException
                // here. Network failures, missing directories and XML errors pass through
                // unchanged.
                throw new ArgumentException($"No repository file was found at location [ {uri} ]");
            }
        }

        public static string DownloadText(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            switch (uri.Scheme)
            {
                case "file":
                    return File.ReadAllText(uri.LocalPath);
                case "http":
                case "https":
                    using (var wc = new WebClient())
                    {
                        // Caching is turned off and a random GUID is added as a query, so each
                        // call fetches the current file rather than a stored copy.
                        wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                        return wc.DownloadString($"{uri}?{Guid.NewGuid()}");
                    }
                default:
                    throw new InvalidOperationException("Unsupported URI scheme: " + uri.Scheme);

            }
        }

        public static byte[] DownloadData(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            switch (uri.Scheme)
            {
                case "file":
                    return File.ReadAllBytes(uri.LocalPath);
                case "http":
                case "https":
                    using (var wc = new WebClient())
                    {
                        wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                        return wc.DownloadData($"{uri}?{Guid.NewGuid()}");
                    }
                default:
                    throw new InvalidOperationException("Unsupported URI scheme: " + uri.Scheme);

            }
        }

        public string RetrieveProtocol(ProtocolID id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            // The ProtocolID's repository must equal this repository's ID, or an ArgumentException
            // is thrown before any lookup.
            if (id.Repository != this.ID)
                throw new ArgumentException($"{id} does not belong to this repository");

            // Descriptors are matched by ID, and the first one with that ID is used.
            if (Protocols.Any(p => p.ID == id.ID))
            {
                var protocol = Protocols.Find(p => p.ID == id.ID);
                var uri = protocol.GetProtocolUri(new Uri(Location));
                return DownloadText(uri);
            }
            else
            {
                throw new ArgumentException($"No protocol found in the repository with ID: {id}");
            }

        }

        public string RetrieveDescription(ProtocolID id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            if (id.Repository != this.ID)
                throw new ArgumentException($"{id} does not belong to this repository");

            if (Protocols.Any(p => p.ID == id.ID))
            {
                var protocol = Protocols.Find(p => p.ID == id.ID);

                var uri = protocol.GetReadmeUri(new Uri(Location));
                return DownloadText(uri);
            }
            else
            {
                throw new ArgumentException($"No protocol found in the repository with ID: {id}");
            }
        }

        public string RetrieveStringAsset(ProtocolID id, string asset)
        {
            // The asset name is checked before the id, so an empty asset throws even when id is
            // also null.
            if (string.IsNullOrEmpty(asset)) throw new ArgumentNullException(nameof(asset));
            if (id == null) throw new ArgumentNullException(nameof(id));

            if (id.Repository != this.ID)
                throw new ArgumentException($"{id} does not belong to this repository");

            if (Protocols.Any(p => p.ID == id.ID))
            {
                var protocol = Protocols.Find(p => p.ID == id.ID);

                var uri = protocol.GetAssetUri(new Uri(Location), asset);
                return DownloadText(uri);
            }
            else
            {
                throw new ArgumentException($"No protocol found in the repository with ID: {id}");
            }

        }

        public byte[] RetrieveDataAsset(ProtocolID id, string asset)
        {
            if (string.IsNullOrEmpty(asset)) throw new ArgumentNullException(nameof(asset));

            if (id == null) throw new ArgumentNullException(nameof(id));
            if (id.Repository != this.ID)
                throw new ArgumentException($"{id} does not belong to this repository");

            if (Protocols.Any(p => p.ID == id.ID))
            {
                var protocol = Protocols.Find(p => p.ID == id.ID);

                var uri = protocol.GetAssetUri(new Uri(Location), asset);
                // This is the same lookup as RetrieveStringAsset, but the result is raw bytes, for
                // assets that are not text.
                return DownloadData(uri);
            }
            else
            {
                throw new ArgumentException($"No protocol found in the repository with ID: {id}");
            }

        }

    }
}
