using System;
using System.Text.RegularExpressions;

namespace LabBench.Storage.Repository
{
    public class ProtocolID
    {
        public string ID { get; }

        public string Repository { get; }

        /// <summary>
        /// The pattern allows exactly one "@", with 1 to 63 letters, digits or dots before it and 1
        /// to 255 after it, so Split below always yields exactly two parts.
        /// </summary>
        private readonly Regex regex = 
            new Regex("^[A-Za-z0-9.]{1,63}@[A-Za-z0-9.]{1,255}$", 
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        public ProtocolID(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (!regex.IsMatch(id)) throw new ArgumentException($"ID [ {id} ] is not a valid ID for a protocol");

            string[] parts = id.Split('@');
            ID = parts[0];
            Repository = parts[1];
        }

        public override string ToString() => ID + "@" + Repository;
    }
}
