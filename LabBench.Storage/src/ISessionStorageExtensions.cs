/*
 * Applies the same lookup pattern to sessions, keyed by Name rather than ID. Exists scans Sessions
 * for the name, and GetRecord checks Exists before returning a match, so an unknown name raises
 * InvalidOperationException.
 */
using System;
using System.Linq;

namespace LabBench.Storage
{
    public static class ISessionStorageExtensions
    {
        public static bool Exists(this ISessionStorage self, string name)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            return self.Sessions.Any(record => record.Name == name);
        }

        public static ISessionRecord GetRecord(this ISessionStorage self, string name)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (!self.Exists(name)) throw new InvalidOperationException($"Experiment [ {name} ] does not exists");

            // If several sessions share a name, the first in enumeration order is returned.
            return self.Sessions.First(record => record.Name == name);
        }
    }
}
