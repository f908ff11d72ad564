/*
 * Checks that the test instrument setup registers a factory for each of the four instrument types,
 * and that a device without a license is marked as failed once it is put in use.
 */
using LabBench.Instruments;
using LabBench.Interface;
using Xunit;

namespace LabBench.Tests.Instruments
{
    public class InstrumentDbTests
    {
        [Fact]
        public void CreateRegistersEveryInstrumentType()
        {
            TestInstruments.Use();

            foreach (var type in new[] { InstrumentType.DAQmx, InstrumentType.LIO, InstrumentType.Algometry, InstrumentType.Display })
                Assert.NotNull(ConnectionManager.GetFactory(type));
        }

        [Theory]
        [InlineData(InstrumentType.DAQmx)]
        [InlineData(InstrumentType.LIO)]
        [InlineData(InstrumentType.Algometry)]
        [InlineData(InstrumentType.Display)]
        public void AnUnlicensedDeviceIsLeftInError(InstrumentType type)
        {
            TestInstruments.Use();
            // A record for a port and ID that have no license.
            var record = new InstrumentRecord(type, "COM9", $"{type}-9");

            // Marking the record as used triggers its setup. Without a license it goes into error,
            // is not ready, and explains why with its ID.
            record.Used = true;

            Assert.True(record.Error);
            Assert.False(record.Ready);
            Assert.Equal($"No license found for device [ {record.ID} ]", record.Advice);
        }
    }
}
