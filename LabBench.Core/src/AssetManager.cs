/*
 * Describes files bundled with a protocol, reads their content into memory and answers lookups by
 * ID. Each Asset derives its format from the file extension and its encoding from that format.
 * AssetManager.Initialize calls Load on every asset. Load reads from the experiment's stored copy
 * when the experiment exists in StorageDB, and otherwise from the protocol's local files. Binary
 * files are held as Base64 text so that every asset keeps its content in one string field, which
 * GetDataContent and GetImage decode again. Validation reports missing IDs, missing file names and
 * unsupported extensions into a shared result collection.
 */
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LabBench.Storage;
using System.IO;
using System.Drawing;

namespace LabBench.Core {
    public class Asset : LabBench.Interface.IIdentifiable
    {
        [XmlAttribute("id")]
        public string ID {get;set;}

        [XmlAttribute("file")]
        public string FileName {get;set;}

        /// <summary>
        /// Text formats are read as strings and PNG as bytes. A file with no name or an
        /// unrecognised extension is INVALID, which makes Retrieve throw.
        /// </summary>
        [XmlIgnore]
        public AssetEncoding Encoding {
            get {
                if (string.IsNullOrEmpty(FileName)) return AssetEncoding.INVALID;
                switch (Format) {
                    case AssetFormat.SCRIPT:
                    case AssetFormat.MARKDOWN:
                    case AssetFormat.TEXT:
                    case AssetFormat.RTF: return AssetEncoding.TEXT;
                    case AssetFormat.PNG: return AssetEncoding.BINARY;
                }
                return AssetEncoding.INVALID;
            }
        }
        
        [XmlIgnore]
        public AssetFormat Format {
            get {
                if (string.IsNullOrEmpty(FileName)) return AssetFormat.INVALID;
                // The match is exact and case-sensitive and includes the dot: "logo.png" gives
                // ".png" and PNG, while "logo.PNG" falls through to INVALID.
                var ext = Path.GetExtension(FileName);
                switch (ext) {
                    case ".py": return AssetFormat.SCRIPT;
                    case ".md": return AssetFormat.MARKDOWN;
                    case ".txt": return AssetFormat.TEXT;
                    case ".rtf": return AssetFormat.RTF;
                    case ".png": return AssetFormat.PNG;
                }
                return AssetFormat.INVALID;   
            }
        }

        /// <summary>
        /// Stays null until Load runs, so the Get*Content methods return data only after
        /// AssetManager.Initialize.
        /// </summary>
        private string content = null;
        internal void Load(Experiment experiment) {
            if (StorageDB.Experiments.Exists(experiment.ID)) {
                content = StorageDB.RetrieveString(experiment.ID, ID);
            } else {
                content = Retrieve(experiment.ProtocolID);
            }
        }

        internal string Retrieve(string protocolId) {
            // Binary data is Base64-encoded here so it fits the string field, and GetDataContent
            // reverses it.
            if (this.Encoding == AssetEncoding.BINARY) {
                var rawdata = LocalStorage.RetrieveProtocolDataAsset(protocolId, FileName);
                return Convert.ToBase64String(rawdata);
            } else if (Encoding == AssetEncoding.TEXT) {
                return LocalStorage.RetrieveProtocolStringAsset(protocolId, FileName);
            }
            throw new InvalidOperationException("Invalid file type in item " + ID);
        }

        public void Validate(ValidationResultCollection result) {
            result.Enter("Asset");
            if (string.IsNullOrEmpty(ID)) {
                result.Error(ErrorGroup.AssetError, AssetError.IdentifierIsMissing, $"Included file has no ID");
                // Each branch calls Leave exactly once, balancing the Enter above.
                result.Leave();
            } else {
                result.Push(ID);
                if (string.IsNullOrEmpty(FileName)) {
                    result.Error(ErrorGroup.AssetError, AssetError.NoFile, "No file is specified for included file [ ID: " + ID + " ]");
                    result.Leave();
                } else {
                    if (this.Format == AssetFormat.INVALID)
                        result.Error(ErrorGroup.AssetError, AssetError.UnsupportedFileType, "Unsupported file type [ " + System.IO.Path.GetExtension(FileName) + " ] in file item [ ID: " + ID + " ]");
                    result.Leave();
                }
            }
        }
        public string GetStringContent() => content;
        public byte[] GetDataContent() => System.Convert.FromBase64String(content);
        public System.Drawing.Bitmap GetImage() => new System.Drawing.Bitmap(new MemoryStream(GetDataContent()));
    }
    public class AssetManager {
        [XmlElement("file-asset",Type =typeof(Asset))]
        public List<Asset> Assets { get; } = new List<Asset>();

        public void Initialize(Experiment experiment) {

            foreach (var item in Assets) {
                item.Load(experiment);
            }
        }
        public void Validate(ValidationResultCollection result) => Assets.ForEach(i => i.Validate(result));

        /// <summary>
        /// Reads every asset straight from the protocol's local files and does not consult
        /// StorageDB. Dictionary.Add throws ArgumentException when two assets share an ID.
        /// </summary>
        public Dictionary<string, string> RetrieveAllAssets(string protocolId) {
            var retValue = new Dictionary<string, string>();
            foreach (var asset in Assets) {
                retValue.Add(asset.ID,asset.Retrieve(protocolId));
            }
            return retValue;
        }

        public bool Exists(string id) {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            return Assets.Exists(item => item.ID == id);
        }

        public Asset this[string id] {
            get {
                // Looks up by exact, case-sensitive ID, and when IDs repeat the first match is
                // returned.
                if (!Exists(id)) throw new ArgumentException("There does not exists a media item with the ID: " + id);
                return Assets.Find(item => item.ID == id);
            }
        }
    }
}
