/*
 * Stores answers to a list of yes/no items as ID/value entries. The question-based constructor
 * seeds one false entry per configured item. UpdateValue and GetValue then find entries by ID;
 * unknown IDs are ignored or read as false. Value exposes the entries as a dictionary that is
 * built lazily from Data and rebuilt on later reads once UpdateValue has changed an entry, while
 * GetData and ToString read the entry list directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using LabBench.Export;

namespace LabBench.Core.Tests.Meta.Survey.Questions
{
    public class BooleanListAnswer : Answer
    {
        public class Entry
        {
			[XmlAttribute("id")]
            public string ID { get; set; }
            public bool Value { get; set; }
        }

        [XmlElement("entry")]
        public List<Entry> Data { get; } = new List<Entry>();

        public BooleanListAnswer() : base()
        {
        }

        public BooleanListAnswer(BooleanListQuestion question) : this()
        {
            // Clearing first means only the question's items appear, each starting as false.
            Data.Clear();
            foreach (var value in question.Items)
            {
                Data.Add(new Entry() { ID = value.ID, Value = false });
            }
        }

        /// <summary>
        /// The cached dictionary is marked stale only when the stored value really changes.
        /// </summary>
        internal void UpdateValue(string id, bool value)
        {
            if (Data.Any(e => e.ID == id))
            {
                var entry = Data.Find(e => e.ID == id);
                if (entry.Value != value)
                {
                    entry.Value = value;
                    dbInvalid = true;
                }
            }
        }

        internal bool GetValue(string id)
        {
            if (Data.Any(e => e.ID == id))
            {
                var entry = Data.Find(e => e.ID == id);
                return entry.Value;
            }
            return false;
        }

        private Dictionary<string, bool> dataDb;
        private bool dbInvalid;

        public override object Value
        {
            get
            {
                if (dbInvalid || dataDb ==null)
                {
                    dataDb = new Dictionary<string, bool>();
                    foreach (var entry in Data)
                    {
                        // Dictionary.Add throws on a repeated key, so entry IDs must be unique for
                        // Value to be read.
                        dataDb.Add(entry.ID, entry.Value);
                    }
                }
                return dataDb;
            }
        }

        public override DataObject GetData()
        {
            return new DataStruct(ID, Data.Select(data => new DataBoolean(data.ID, data.Value)));
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            Data.ForEach(data => builder.AppendLine(String.Format("{0}: {1}", data.ID, data.Value)));
            return builder.ToString();
        }

    }
}
