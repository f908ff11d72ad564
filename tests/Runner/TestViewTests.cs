/*
 * Runs each kind of test on simulated devices through its view model, with the control from
 * ControlCreator shown in a form, and checks what the view presents. Tests are opened through
 * CoreFixture with device XML and role mappings. They are then driven by CoreFixture's run
 * helpers, or step by step with button line changes. Assertions compare view model properties with
 * the stored result, then inspect the form: label text, tool strip items clicked by name, and
 * pixels of the plotted bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LabBench.Core;
using LabBench.Core.Tests.Algometry.ArbitraryTemporalSummation;
using LabBench.Core.Tests.Algometry.ConditionedPain;
using LabBench.Core.Tests.Algometry.ConditionedPainRating;
using LabBench.Core.Tests.Algometry.StaticTemporalSummation;
using LabBench.Core.Tests.Algometry.StaticTemporalSummationRating;
using LabBench.Core.Tests.Algometry.StimulusRating;
using LabBench.Core.Tests.Algometry.StimulusResponse;
using LabBench.Core.Tests.Algometry.TemporalSummation;
using LabBench.Core.Tests.ElectroPhysiology.RegionOfInterest;
using LabBench.Core.Tests.ElectroPhysiology.StimulusResponse;
using LabBench.Core.Tests.Psychophysics.ColdPresser;
using LabBench.Core.Tests.Psychophysics.ThresholdEstimation;
using LabBench.Runner.Controls;
using LabBench.Runner.ViewModel;
using LabBench.Runner.ViewModel.Tests.Electrophysiology;
using LabBench.Runner.ViewModel.Tests.Psychophysics;
using LabBench.Tests.Core;
using NationalInstruments.DAQmx;
using Xunit;

namespace LabBench.Tests.Runner
{
    /// <summary>
    /// Each test kind's view model on a test run behind the licence gate on the simulated devices
    /// (see CoreFixture), with its control from ControlCreator shown in a form: the control is
    /// redrawn on the test's thread as the view model reports the data.
    /// </summary>
    public class TestViewTests
    {
        /// <summary>
        /// One DAQmx device d with a 20 mA DS5 stimulator and a generic amplifier a of 10 V maximal
        /// output, shared by the tests that map stimulator, sampler or button roles to d.
        /// </summary>
        private const string Daq = "<daqmx id='d'><stimulators><ds5 maximal-intensity='20'/></stimulators>" +
            "<amplifiers><generic-amplifier id='a' name='A' maximal-output-voltage='10'/></amplifiers></daqmx>";

        /// <summary>
        /// Attributes shared by the two conditioned pain rows.
        /// </summary>
        private const string Conditioning = "primary-cuff='1' conditional-pressure='25' delta-conditional-pressure='100' pressure-limit='100' delta-pressure='50'";

        /// <summary>
        /// The subject rates the cuff pressure / 5 on the VAS and presses the stop button after the
        /// statuses numbered.
        /// </summary>
        [Theory]
        [InlineData(typeof(AlgometryStimulusRatingTest), "<algometry-stimulus-rating ID='T' name='T' primary-cuff='1' pressure-limit='100' delta-pressure='50' measurement='BOTH'/>", 8, 16)]
        [InlineData(typeof(AlgometryConditionedPainTest), "<algometry-conditioned-pain-modulation ID='T' name='T' " + Conditioning + " vas-pdt='1.2' stop-mode='MECHANICAL_PAIN_THRESHOLD'/>")]
        [InlineData(typeof(AlgometryConditionedPainRatingTest), "<algometry-conditioned-pain-rating ID='T' name='T' " + Conditioning + " measurement='BOTH'/>", 8, 16)]
        [InlineData(typeof(AlgometryStaticTemporalSummationRatingTest), "<algometry-static-temporal-summation-rating ID='T' name='T' primary-cuff='1' pressure-stimulate='30' stimulus-duration='2' measurement='BOTH'/>", 10, 20)]
        [InlineData(typeof(AlgometryStimulusResponseTest), "<algometry-stimulus-response ID='T' name='T' primary-cuff='1' pressure-limit='100' delta-pressure='50' vas-pdt='1.2' stop-mode='MECHANICAL_PAIN_THRESHOLD'/>")]
        [InlineData(typeof(AlgometryTemporalSummationTest), "<algometry-temporal-summation ID='T' name='T' primary-cuff='1' pressure-stimulate='30' t-on='0.2' t-off='0.2' number-of-stimuli='3'/>")]
        [InlineData(typeof(AlgometryStaticTemporalSummationTest), "<algometry-static-temporal-summation ID='T' name='T' primary-cuff='1' pressure-stimulate='30' stimulus-duration='0.5' second-cuff='true'/>")]
        [InlineData(typeof(AlgometryArbitraryTemporalSummationTest), "<algometry-arbitrary-temporal-summation ID='T' name='T' primary-cuff='1'><pressure-stimulate><p value='20'/><p value='40'/></pressure-stimulate>" +
            "<t-on><t value='0.2'/><t value='0.1'/></t-on><t-off><t value='0.2'/><t value='0.1'/></t-off></algometry-arbitrary-temporal-summation>")]
        public void AnAlgometryViewPlotsItsTestAsItRuns(Type kind, string xml, params int[] presses)
        {
            // OpenTest is generic, so reflection makes OpenTest<kind> from the row's Type and
            // invokes it statically with the test XML, a CPAR device c and the mapping
            // Algometer=c.
            var test = (Test)typeof(CoreFixture).GetMethod(nameof(CoreFixture.OpenTest)).MakeGenericMethod(kind).Invoke(null, new object[] { xml, "<cpar id='c'/>", new[] { "Algometer=c" } });
            var model = ViewModelCreator.Create(test, null);
            int updates = 0;
            // Only changes raised while the test is running are counted.
            model.PropertyChanged += (s, e) => updates += test.State == TestState.RUNNING ? 1 : 0;

            using (var form = Show(model))
            {
                // The simulated rating is the first cuff's actual pressure divided by 5, so a
                // pressure of 50 rates 10. Rows without press numbers pass an empty array.
                var result = CoreFixture.RunCuff<Result>(test, s => s.ActualPressure[0] / 5, presses);

                // Data and its members are read by reflection because each kind has its own data
                // type. Only the properties PDT, PTT and Responses that this data type has are
                // compared with the result.
                var data = Get(model, "Data");
                Assert.True(updates > 5, $"{updates} updates");
                Assert.True(((IList<double>)Get(data, "Time")).Count > 5);
                // The thresholds and ratings the view shows are the result's.
                foreach (var name in new[] { "PDT", "PTT", "Responses" }.Where(n => data.GetType().GetProperty(n) != null))
                    Assert.Equal(Get(result, name), Get(data, name));
                // True if any pixel of a shown bitmap has red above 200 and green and blue below
                // 60.
                Assert.True(Plotted(form, c => c.R > 200 && c.G < 60 && c.B < 60), "the pressure is plotted in red");
            }
        }

        [Fact]
        public void TheThresholdEstimationViewPlotsEveryTrial()
        {
            // A psi method of 10 trials on one single-sample channel, mapped to device d for both
            // stimulator and button.
            var test = CoreFixture.OpenTest<ThresholdEstimationTest>("<psychophysics-threshold-estimation ID='T' name='T'><update-rate-deterministic value='50'/><channels>" +
                "<channel ID='C' name='C' channel-type='single-sample' Imax='10'><psi-method number-of-trials='10'><quick alpha='0.5' beta='1' lambda='0.02' gamma='0'/>" +
                "<alpha n='20' x0='0.05' x1='1' type='linspace'/><beta n='3' x0='0' x1='1' type='linspace'/><intensity n='20' x0='0.05' x1='1' type='linspace'/></psi-method>" +
                "<pulse Is='x' Ts='1' Tdelay='0'/></channel></channels><yes-no-task/></psychophysics-threshold-estimation>", Daq, "Stimulator=d", "Button=d");
            var model = (ThresholdEstimationViewModel)ViewModelCreator.Create(test, null);
            var counts = new List<int>();
            // Records the first series' point count each time Series changes.
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(model.Series)) counts.Add(model.Series[0].Data.Count); };

            using (var form = Show(model))
            {
                // The simulated subject answers yes by pressing whenever the channel's intensity
                // is above 4.5.
                CoreFixture.Run(test, () => { if (test.Channels[0].Intensity > 4.5) CoreFixture.Press(); });

                var estimate = ((ThresholdResult)test.Session["T"]).GetEstimate("C");
                // The series grows one point per trial, from empty to all 10 trials, so 11
                // distinct counts appear.
                Assert.Equal(Enumerable.Range(0, 11), counts.Distinct());
                Assert.Equal(estimate.Points.Select(p => (p.X, p.Y)), model.Series[0].Data.Select(p => (p.X, p.Y)));
                // The status text reports the estimate's number of data points.
                Assert.Equal(("C", $"Points: {estimate.DataPoints.Count}"), (model.ActiveChannel, model.ChannelStatus));
                Assert.True(Plotted(form, c => c.R > 100 && c.G < 40 && c.B < 40), "the trials are plotted in dark red");
            }
        }

        [Fact]
        public void TheColdPressorViewShowsTheStateAndTheThresholds()
        {
            // A cold pressor test with a 10 time limit, read from BUTTON_1 on device d.
            var test = CoreFixture.OpenTest<ColdPressorTest>("<psychophysics-cold-pressor ID='T' name='T' measurement='BOTH' time-limit='10' button='BUTTON_1'/>", Daq, "Button=d");
            var model = (ColdPressorViewModel)ViewModelCreator.Create(test, null);
            var states = new List<ColdPressorState>();
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(model.ColdPressorState)) states.Add(model.ColdPressorState); };

            using (var form = Show(model))
            {
                test.Start();
                // The hand goes in (press and release), then the subject presses at the PDT and the PTT.
                foreach (var pressed in new[] { true, false, false, true, false, false, false, true })
                {
                    // The line is written as !pressed, so a press drives it false. Each step waits
                    // 50 ms, then runs the test for 50.
                    Device.SetLine(CoreFixture.ButtonLine, !pressed);
                    Thread.Sleep(50);
                    test.Run(50);
                }
                // Leaves the line in the released state for later tests.
                Device.SetLine(CoreFixture.ButtonLine, true);

                var result = (ColdPressorResult)test.Session["T"];
                // The view shows the same PDT and PTT as the stored result.
                Assert.Equal(new[] { result.PDT, result.PTT }, new[] { model.Data.PDT, model.Data.PTT });
                Assert.Contains(ColdPressorState.PDT, states);
                Assert.Equal(ColdPressorState.COMPLETED, states.Last());
                // The label text formats the PTT with one decimal.
                Assert.Contains($"PTT: {result.PTT:0.0}s", Text(form));
            }
        }

        [Fact]
        public void TheRegionOfInterestCommandsActOnItsTestAndTheStimulusResponseViewFollowsItsTest()
        {
            // Sampling attributes shared by both tests.
            const string sampling = "channel='a' sample-rate='10000' sample-duration='10' stimulus-update-rate='10000'";
            // Opens a protocol with an ROI test R and a stimulus-response test S that refers to R
            // through roi-test-identifier. Both map stimulator and sweep sampler to d, and S also
            // maps the button.
            var session = CoreFixture.Open($"<protocol id='p' name='P'><tests><electrophysiology-region-of-interest ID='R' name='R' {sampling} initial-intensity='2' " +
                "intensity-step='2' maximal-intensity='20' step-is-relative='False'><roi type='single-response' response-calculation='peak-to-peak' t1='0' t2='8'/>" +
                $"<pulse Is='x' Ts='2' Tdelay='2'/></electrophysiology-region-of-interest><electrophysiology-stimulus-response ID='S' name='S' {sampling} " +
                "roi-test-identifier='R' initial-intensity='2' intensity-increase='0.5' maximal-intensity='20'><manual-stop-criterion/><pulse Is='x' Ts='2' Tdelay='2'/>" +
                "</electrophysiology-stimulus-response></tests></protocol>", out var experiment, Daq,
                CoreFixture.Assign("electrophysiology-region-of-interest", "Stimulator=d", "SweepSampler=d") +
                CoreFixture.Assign("electrophysiology-stimulus-response", "Stimulator=d", "SweepSampler=d", "Button=d"));
            var roi = (ROITest)experiment.Protocol.Tests[0];
            var model = (RegionOfInterestViewModel)ViewModelCreator.Create(roi, null);

            using (var form = Show(model))
            {
                roi.Start();
                // The step is absolute 2 from an initial 2: up, up, down goes 2, 4, 6, 4.
                Click(form, "upBtn", "upBtn", "downBtn");
                Assert.Equal(4, roi.Intensity);

                // Stimulating disables the controls until the sweep is done. SpinUntil keeps
                // running the test in steps of 10 until they are enabled again, for up to 5000 ms.
                Click(form, "stimulateBtn");
                Assert.False(model.ControlEnabled);
                Assert.True(SpinWait.SpinUntil(() => { roi.Run(10); return model.ControlEnabled; }, 5000));
                // A 4 mA pulse is 2 V.
                Assert.Equal(2, model.Signal.Max() - model.Signal.Min(), 2);

                var region = ((ROIResult)session["R"]).Region;
                // Updating the region in the view model changes T1 and T2 of the region stored in
                // the result.
                model.UpdateROI(1, 6);
                Assert.Equal(new[] { 1.0, 6 }, new[] { region.T1, region.T2 });
                // One click up and two down leave the ratio at 40.
                Click(form, "upThresholdRatio", "downThresholdRatio", "downThresholdRatio");
                Assert.Equal(40, roi.CurrentThresholdRatio);
                // Update threshold: 40 % of the response.
                Click(form, "toolStripButton3");
                // The response measured above is 2 V peak to peak, so 40 % of it gives 0.8.
                Assert.Equal(0.8, region.Threshold, 3);
                // Status items show the intensity, the ratio and the region in ms.
                Assert.Subset(new HashSet<string>(Items(form).Select(i => i.Text)), new HashSet<string> { "4.00mA", "40.0%", "1.00 - 6.00ms" });
                Assert.True(Plotted(form, c => c.G > 80 && c.R < 40 && c.B < 40), "the region is plotted in green");

                // Accepting completes the ROI test.
                Click(form, "btnAccept");
                Assert.Equal(TestState.COMPLETED, roi.State);
            }

            var sr = (SRTest)experiment.Protocol.Tests[1];
            var curve = (StimulusResponseViewModel)ViewModelCreator.Create(sr, null);
            using (var form = Show(curve))
            {
                // With a manual stop criterion, a single press after the third response ends the
                // test.
                CoreFixture.Run(sr, () => { if (((SRResult)session["S"]).Responses.Count == 3) CoreFixture.Press(); });

                var result = (SRResult)session["S"];
                // The curve pairs each intensity with its response, in order.
                Assert.Equal(result.Intensities.Zip(result.Responses, (x, y) => (x, y)), curve.Curve.Select(p => (p.X, p.Y)));
                // The view holds the last sweep's values for the result's channel as the same
                // instance.
                Assert.Same(result.Sweeps.Last().Channels[result.Channel].Values, curve.Signal);
                Assert.True(Plotted(form, c => c.G > 200 && c.R < 235 && c.B < 235), "the region is marked on the signal");
            }
        }

        /// <summary>
        /// A form showing the view model's control, focused as the main window does.
        /// </summary>
        private static Form Show(TestViewModel model)
        {
            // An 800 by 600 form filled by the view model's control.
            var form = new Form { ClientSize = new Size(800, 600) };
            var control = ControlCreator.Create(model);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            // Focus is called before the form is shown.
            model.Focus();
            form.Show();
            return form;
        }

        /// <summary>
        /// Reads a property by name through reflection. A name the type lacks gives a null
        /// PropertyInfo, so the call throws.
        /// </summary>
        private static object Get(object owner, string name) => owner.GetType().GetProperty(name).GetValue(owner);

        /// <summary>
        /// Depth-first over descendants, each control listed before its own children. The root
        /// itself is not included.
        /// </summary>
        internal static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

        private static string Text(Control control) => string.Join("\n", All(control).OfType<Label>().Select(l => l.Text));

        private static IEnumerable<ToolStripItem> Items(Control control) => All(control).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>());

        /// <summary>
        /// Clicks tool strip items by name, in the order given. Single throws if a name matches no
        /// item or several.
        /// </summary>
        private static void Click(Control control, params string[] buttons) => buttons.ToList().ForEach(b => Items(control).Single(i => i.Name == b).PerformClick());

        /// <summary>
        /// Whether a picture in the control has a pixel of a colour.
        /// </summary>
        private static bool Plotted(Control control, Func<Color, bool> colour)
        {
            // Processes pending messages so that waiting repaints reach the bitmaps before their
            // pixels are read.
            Application.DoEvents();
            foreach (var image in All(control).OfType<PictureBox>().Select(p => p.Image).OfType<Bitmap>())
            {
                // Locking in 32 bpp ARGB gives one int per pixel, whatever the bitmap's own
                // format, so Color.FromArgb can read each one.
                var data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[data.Width * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                // The bits are unlocked before the pixels are tested, so the bitmap is released
                // even when a match returns early.
                image.UnlockBits(data);
                if (pixels.Any(p => colour(Color.FromArgb(p))))
                    return true;
            }
            // False when no picture box holds a bitmap or no pixel matches.
            return false;
        }
    }
}
