/*
 * Immutable description of an instrument a test needs: test type, optional test ID and logical
 * name. It is required unless the four-argument constructor says otherwise.
 */
using System;

namespace LabBench.Core.Setup
{
    public class InstrumentDescriptor
    {
        public string LogicalName { get; }

        public TestType TestType { get; }
        public string TestID { get; }
        public bool Required { get; }

        public InstrumentDescriptor(TestType testType, string testId, string logicalName)
        {
            TestType = testType;
            TestID = testId;
            LogicalName = logicalName;
            Required = true;
        }
        public InstrumentDescriptor(TestType testType, string testId, string logicalName, bool required)
        {
            TestType = testType;
            TestID = testId;
            LogicalName = logicalName;
            Required = required;
        }
        /// <summary>
        /// The test ID is left out when null or empty; with TestID "T1" and LogicalName "Stim", the
        /// text is the test type followed by ":T1&lt;=Stim".
        /// </summary>
        public override string ToString() => String.IsNullOrEmpty(TestID) ? $"{TestType}<={LogicalName}" : $"{TestType}:{TestID}<={LogicalName}";
    }
}
