/*
 * Exercises ValidationResultCollection and the DS5 stimulator. Enter opens a named context level,
 * Push gives it an identifier and Leave closes it, so each message is prefixed with the contexts
 * open when it was added. Only Error makes Passed false, while Information and Warning just make
 * the collection non-empty. The last test deserializes a DS5 from XML and checks how it maps
 * intensity to control voltage.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LabBench.Interface.Setup.Stimulators;
using LabBench.Interface.Validation;
using Xunit;

namespace LabBench.Tests.Interface
{
    public class ValidationTests
    {
        private enum Code
        {
            /// <summary>
            /// The value 6 shows up in the error codes asserted below.
            /// </summary>
            Missing = 6
        }

        [Fact]
        public void MessagesCarryTheContextTheyWereFoundIn()
        {
            var result = new ValidationResultCollection();
            result.Enter("Protocol");
            result.Push("p1");
            result.Enter("Test Element");
            result.Push("t1");
            result.Error(ErrorGroup.ProtocolError, Code.Missing, "Is is not specified");
            // The warning is added after this Leave, so it carries only the Protocol [ p1 ]
            // context.
            result.Leave();
            result.Warning(LabBenchErrorGroups.LabBenchIOErrors, Code.Missing, "No stimulators");
            result.Leave();

            Assert.Equal(new[] { "Protocol [ p1 ] / Test Element [ t1 ]: Is is not specified", "Protocol [ p1 ]: No stimulators" },
                result.Select(r => r.Message));
            // The two groups give different codes, and both codes end in 006, the value of
            // Code.Missing.
            Assert.Equal(new[] { 4006, 102006 }, result.Select(r => r.ErrorCode));
        }

        [Fact]
        public void OnlyErrorsFailTheValidation()
        {
            var result = new ValidationResultCollection();
            Assert.True(result.Empty);
            Assert.True(result.Passed);

            result.Enter("Experiment");
            result.Information(ErrorGroup.ProtocolError, Code.Missing, "No description");
            result.Warning(ErrorGroup.ExperimentSetupError, Code.Missing, "No devices");
            Assert.False(result.Empty);
            Assert.True(result.Passed);

            result.Error(ErrorGroup.TEST, Code.Missing, "No ID");
            result.Leave();
            Assert.False(result.Passed);
        }

        [Fact]
        public void Ds5ConvertsIntensityToItsControlVoltage()
        {
            var xml = "<ds5 id=\"S1\" name=\"DS5\" maximal-intensity=\"50\" maximal-voltage=\"10\" />";
            var ds5 = (DS5)new XmlSerializer(typeof(DS5), new XmlRootAttribute("ds5")).Deserialize(new StringReader(xml));

            // 50 mA at 10 V is 0.2 V per mA: 25 mA gives 5 V and -10 mA gives -2 V, so the sign is
            // kept.
            Assert.Equal(5.0, ds5.Convert(25.0), 9);
            Assert.Equal(-2.0, ds5.Convert(-10.0), 9);
        }
    }
}
