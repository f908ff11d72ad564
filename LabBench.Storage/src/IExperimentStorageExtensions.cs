/*
 * Looks up and removes experiments by ID on top of an IExperimentStorage's Experiments sequence.
 * Remove and GetRecord first check Exists, so an unknown ID raises InvalidOperationException
 * instead of failing inside First. Each call enumerates Experiments again.
 */
using System;
using System.Linq;

namespace LabBench.Storage
{
    public static class IExperimentStorageExtensions
    {
        public static void Remove(this IExperimentStorage self, string id)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if(!self.Exists(id)) throw new InvalidOperationException($"Experiment [ {id} ] does not exists");

            // The ID is resolved to its record, and that record is handed to the storage's own
            // record-based Remove.
            self.Remove(self.GetRecord(id));
        }

        public static bool Exists(this IExperimentStorage self, string id)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

            return self.Experiments.Any(record => record.ID == id);
        }

        public static IExperimentRecord GetRecord(this IExperimentStorage self, string id)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (!self.Exists(id)) throw new InvalidOperationException($"Experiment [ {id} ] does not exists");

            // Exists has already passed, so First finds a match. If two records share an ID, the
            // first in enumeration order is returned.
            return self.Experiments.First(record => record.ID == id);
        }
    }
}
