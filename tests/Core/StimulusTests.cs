/*
 * Generates each kind of stimulus inside a stimulus file and reads single samples back by time.
 * This checks both the waveform length, which includes the padding, and the value at a chosen
 * instant. At 1 kHz each sample is 1 ms, so the times in the cases are whole milliseconds.
 */
using System;
using System.Collections.Generic;
using LabBench.Core;
using LabBench.Core.Stimulation;
using LabBench.Storage;
using Xunit;

namespace LabBench.Tests.Core
{
    public class StimulusTests
    {
        /// <summary>
        /// A stimulus file of intensity x = 2 sampled at 1 kHz, 5 ms either side of the stimulus.
        /// </summary>
        [Theory]
        [InlineData("<pulse Is='x' Ts='10' Tdelay='5'/>", 7, 2)]
        [InlineData("<pulse Is='x' Ts='10' Tdelay='5'/>", 15, 0)]
        [InlineData("<ramp Is='x' Ts='10' Tdelay='0'/>", 5, 1)]
        [InlineData("<sine Is='x' Ts='1000' Tdelay='0' Frequency='1'/>", 250, 2)]
        [InlineData("<arbitrary Ts='10' Tdelay='2' expression='x * t * t'/>", 5, 18)]
        [InlineData("<combined><pulse Is='1' Ts='10' Tdelay='0'/><ramp Is='x' Ts='10' Tdelay='0'/></combined>", 5, 2)]
        [InlineData("<repeated Tdelay='0' Tperiod='10' N='3'><pulse Is='x' Ts='2' Tdelay='0'/></repeated>", 21, 2)]
        [InlineData("<repeated Tdelay='0' Tperiod='10' N='3'><pulse Is='x' Ts='2' Tdelay='0'/></repeated>", 25, 0)]
        public void EachStimulusKindGivesItsValues(string stimulus, double time, double expected)
        {
            // Created with no variables before parsing. x is set by the file's Is attribute, not
            // by this context.
            TestContext.Create(new Dictionary<string, object>(), null, null);
            var file = $"<stimulus-file Is='2' Tpadding='5' UpdateRate='1000'>{stimulus}</stimulus-file>".ToObject<StimulusFile>();

            var waveform = file.Generate();

            // The length is the stimulus span in ms plus 5 ms of padding on each side. A pulse
            // from 0 to 15 ms, for example, gives 25 samples.
            Assert.Equal(file.Stimulus.Tmax - file.Stimulus.Tmin + 10, waveform.Values.Length);
            // IndexOf needs an exact match in Time, so each case's time must fall on a sample. For
            // the pulse, 5..15 ms is on, so 7 gives 2 and 15 gives 0. For the arbitrary case, 5 ms
            // is 3 ms after its delay, giving 2 · 3 · 3 = 18. For repeated pulses, 21 ms falls in
            // the third pulse (20..22 ms) and 25 ms falls between pulses.
            Assert.Equal(expected, waveform.Values[Array.IndexOf(waveform.Time, time)], 6);
        }
    }
}
