/*
 * Runs XML-defined experiments and protocols through the core fixture helpers and checks what
 * comes out: validation messages, the survey state machine, script evaluation of defines and
 * earlier answers, per-test session results, and culture-independent answers. Each test builds its
 * own protocol from an XML string. CoreFixture.Install, Open and OpenTest turn that string into an
 * experiment, a session or a single test. Surveys are driven by hand with Start, SetAnswer,
 * Advance and Accept, in that order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using LabBench.Core;
using LabBench.Core.Tests.Meta.Survey;
using LabBench.Core.Tests.Meta.Survey.Questions;
using LabBench.Export;
using LabBench.Interface.Validation;
using LabBench.Storage;
using Xunit;

namespace LabBench.Tests.Core
{
    public class ProtocolTests
    {
        [Fact]
        public void AnExperimentLoadsItsProtocolFromTheRepositoryAndPasses()
        {
            // Set up before the experiment is parsed. The experiment names its protocol by
            // reference instead of embedding it, and the asserts below expect that reference to
            // resolve to a protocol with one survey of eight questions.
            TestStorage.Use();
            var experiment = "<experiment id='uninstalled' name='Demo' protocol='survey@labbench.io'><experimental-setup/></experiment>".ToObject<Experiment>();

            // Single() throws unless the resolved protocol holds exactly one test.
            var survey = (SurveyTest)experiment.Protocol.Tests.Single();
            Assert.Equal(8, survey.Questions.Count);
            Assert.True(experiment.ValidateUninstalledExperiment().Passed);
        }

        [Fact]
        public void ABrokenProtocolReportsItsErrors()
        {
            // The protocol is broken on purpose. It has a duplicate define A without a value, a
            // dependency on a test X that does not exist, a boolean question without a title, and
            // two tests that share the ID S.
            var experiment = CoreFixture.Install("<protocol id='p'><defines><define name='A' value='1'/><define name='A'/></defines><tests>" +
                "<meta-survey ID='S' name='S'><dependencies><dependency ID='X'/></dependencies><content><boolean id='b' instruction='?'/></content></meta-survey>" +
                "<meta-survey ID='S'><content/></meta-survey></tests></protocol>");

            var results = experiment.ValidateUninstalledExperiment();

            // Only error-severity results are counted, so warnings about the same protocol do not
            // change the expected count.
            var errors = results.Where(r => r.Severity == ResultSeverity.Error).Select(r => r.Message).ToList();
            Assert.False(results.Passed);
            // Ten errors are expected, though only four are checked by text. A change in how many
            // errors any of these faults produce breaks this count.
            Assert.Equal(10, errors.Count);
            Assert.Contains("Experiment / Protocol [ p ]: The IDs for the tests in the protocol are not unique", errors);
            Assert.Contains("Experiment / Protocol [ p ] / Define: A define does not have a value", errors);
            Assert.Contains("Experiment / Protocol [ p ] / Test Element [ S ]: Dependency [ X ] in test [ S ] does not exists in protocol", errors);
            Assert.Contains("Experiment / Protocol [ p ] / Test Element [ S ] / Question [ b ]: Question [ b ] in the survey test [ S ] does not have a Title", errors);
        }

        [Fact]
        public void ASurveyRunsToCompletionAndItsAnswersAreExported()
        {
            // The numeric question accepts 18 to 99 inclusive. The boolean question follows it, so
            // the survey has exactly two steps.
            CoreFixture.Open("<protocol id='p' name='P'><tests><meta-survey ID='S1' name='Survey'><content>" +
                "<numeric id='age' title='Age' instruction='Age?'><validation min='18' min-included='true' max='99' max-included='true'/></numeric>" +
                "<boolean id='slept' title='Sleep' instruction='Slept?' true-label='Yes' false-label='No'/></content></meta-survey></tests></protocol>", out var experiment);
            var survey = (SurveyTest)experiment.Protocol.Tests[0];

            survey.Start();
            ((NumericalQuestion)survey.Current).SetAnswer(120);
            // 120 is outside 18..99, so the survey must refuse to move on until a valid answer
            // replaces it.
            Assert.False(survey.NextPossible);
            ((NumericalQuestion)survey.Current).SetAnswer(30);
            survey.Advance();
            ((BooleanQuestion)survey.Current).SetAnswer(true);
            // Advancing past the last question does not finish the test. It waits in PENDING until
            // Accept moves it to COMPLETED.
            survey.Advance();
            Assert.Equal(TestState.PENDING, survey.State);
            survey.Accept();

            Assert.Equal(TestState.COMPLETED, survey.State);
            // The exported data holds a "completed" array with one flag per test and a "data"
            // array whose first item maps the test ID S1 to a struct of answers keyed by question
            // ID.
            var data = experiment.GetData();
            Assert.True(((DataBoolean)data.Field<DataArray>("completed").Items.Single()).Value);
            var answers = data.Field<DataArray>("data").Items[0].Field<DataStruct>("S1");
            Assert.Equal(30, answers.Field<DataNumber>("age").Value);
            Assert.True(answers.Field<DataBoolean>("slept").Value);
        }

        [Fact]
        public void ScriptsEvaluateDefinesAndEarlierResults()
        {
            // HALF is computed from LIMIT, so HALF = 20 / 2, which str() prints as "10.0". S2
            // depends on S1, and S3 is excluded by a condition that is false for LIMIT = 20.
            CoreFixture.Open("<protocol id='p' name='P'><defines><define name='LIMIT' value='20'/><define name='HALF' value='LIMIT / 2'/></defines><tests>" +
                "<meta-survey ID='S1' name='A'><content><numeric id='age' title='Age' instruction='?'/></content></meta-survey>" +
                "<meta-survey ID='S2' name='B'><dependencies><dependency ID='S1'/></dependencies><content>" +
                "<text id='young' title='Young' instruction='?' condition=\"S1['age'] &lt; HALF\"/>" +
                "<text id='note' title=\"dynamic: SESSION_NAME + ' is ' + str(int(S1['age'])) + ' of ' + str(HALF)\" instruction='?'/></content></meta-survey>" +
                "<meta-survey ID='S3' name='C'><condition expression='LIMIT &gt; 100' help=\"dynamic: 'LIMIT is ' + str(LIMIT)\"/><content/></meta-survey>" +
                "</tests></protocol>", out var experiment);
            var tests = experiment.Protocol.Tests.Cast<SurveyTest>().ToArray();
            // S2 is BLOCKED because its dependency S1 has not completed yet.
            Assert.Equal(TestState.BLOCKED, tests[1].State);
            Assert.Equal(TestState.EXCLUDED, tests[2].State);
            // The exclusion reason comes from evaluating the condition's dynamic help text, giving
            // 'LIMIT is ' + str(20).
            Assert.Equal("LIMIT is 20", tests[2].GetExclusionReason());

            tests[0].Start();
            ((NumericalQuestion)tests[0].Current).SetAnswer(30);
            tests[0].Advance();
            tests[0].Accept();
            tests[1].Start();

            // With S1's age at 30, the condition 30 < HALF (10) is false, so the question "young"
            // is skipped and "note" becomes the first question.
            Assert.Equal("note", tests[1].Current.ID);
            // The dynamic title evaluates SESSION_NAME to the fixture's S001, int(30) to "30" and
            // HALF to "10.0".
            Assert.Equal("S001 is 30 of 10.0", tests[1].Current.Title);
        }

        [Fact]
        public void ASetupWithAnLioBoxWithoutStimulatorFailsValidation()
        {
            // The LIO device has an empty stimulators element, which the setup validation must
            // reject.
            var experiment = ("<experiment id='x' name='X' protocol='survey@labbench.io'><experimental-setup><devices><lio id='l'><stimulators/></lio></devices>" +
                "<device-mapping/></experimental-setup></experiment>").ToObject<Experiment>();
            var results = new ValidationResultCollection();

            // The setup is validated on its own, not through the experiment. The message is
            // matched by suffix because results carry a path prefix like the messages above.
            Assert.False(experiment.Setup.Validate(results));
            Assert.Contains(results, r => r.Message.EndsWith("No stimulators has been defined for the LIO device"));
        }

        [Fact]
        public void ADiscardedTestGetsBackItsOwnResult()
        {
            var session = CoreFixture.Open("<protocol id='p' name='P'><tests><meta-survey ID='A' name='A'><content/></meta-survey>" +
                "<meta-survey ID='B' name='B'><content/></meta-survey></tests></protocol>", out var experiment);
            var tests = experiment.Protocol.Tests;

            // Both tests get a result in the session before one is discarded, so the check shows
            // that discarding A leaves B's result in place.
            session.Initialize(tests[0]);
            session.Initialize(tests[1]);
            session.Discard(tests[0]);

            Assert.IsType<NullResult>(session["A"]);
            Assert.IsType<SurveyResult>(session["B"]);
        }

        [Fact]
        public void ADateAnswerReadsBackUnderAnyCulture()
        {
            // The empty second argument means the test runs with no devices.
            var survey = CoreFixture.OpenTest<SurveyTest>("<meta-survey ID='S' name='S'><content><time id='d' title='D' instruction='?'/></content></meta-survey>", "");
            // The culture is thread-wide state, so it is saved here and restored in the finally
            // block to keep other tests unaffected.
            var culture = Thread.CurrentThread.CurrentCulture;
            survey.Start();
            var question = (DateTimeQuestion)survey.Current;
            question.SetAnswer(new DateTime(2024, 5, 6, 10, 30, 0));
            try
            {
                // th-TH formats dates with the Thai Buddhist calendar by default. The answer must
                // still read back equal to what was set, so its storage must not depend on the
                // current culture's date format.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
                Assert.Equal(new DateTime(2024, 5, 6, 10, 30, 0), question.GetAnswer());
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
