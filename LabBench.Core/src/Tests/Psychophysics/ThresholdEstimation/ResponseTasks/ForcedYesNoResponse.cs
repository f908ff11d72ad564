/*
 * Collects yes/no responses by drawing a red NO half and a green YES half on a display and reading
 * where it is clicked. DoStart computes the two areas, renders them once and sends the image as
 * PNG bytes. DoRun then alternates between stimulating with a fresh test point and waiting for a
 * click. The click is mapped to an area, recorded in the channel's estimate and fed back to the
 * channel. An error in either step marks the estimate failed and returns to stimulating.
 */
using LabBench.Core.Data;
using LabBench.Core.Setup;
using LabBench.Interface;
using LabBench.Interface.Validation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;

namespace LabBench.Core.Tests.Psychophysics.ThresholdEstimation.ResponseTasks
{
    public class ForcedYesNoResponse : ResponseAlgorithm
    {
        /// <summary>
        /// Pixel areas are set in DoStart and shared by the drawing and the click tests, so both
        /// use the same bounds. With an 800 by 600 display, NO spans x 0 to 398 and YES spans x 400
        /// to 798.
        /// </summary>
        Rectangle noArea;
        Rectangle yesArea;

        IDisplay display;

        [XmlAttribute("display-width")]
        public int DisplayWidth { get; set; }

        [XmlAttribute("display-height")]
        public int DisplayHeight { get; set; }

        [XmlIgnore]
        public override double Gamma { get => 0.0; }

        private InstrumentDescriptor GetDisplayDescriptor()
            => new InstrumentDescriptor(TestType, TestID, "Display");


        protected override List<InstrumentDescriptor> GetResponseDevices()
            => new List<InstrumentDescriptor> { GetDisplayDescriptor() };

        public override void Validate(ValidationResultCollection result) { }

        protected override void ValidateResponseDevices(ValidationResultCollection result, ExperimentalSetup setup)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            if (setup == null)
                throw new ArgumentNullException("setup");

            setup.ValidateInstrument<IDisplay>(GetDisplayDescriptor(), result);
        }

        protected override void InitializeResponseDevices(ExperimentalSetup setup)
            => display = setup.GetInstrument<IDisplay>(GetDisplayDescriptor());

        /// <summary>
        /// Only devices that are present are listed, so before InitializeResponseDevices the
        /// display is left out.
        /// </summary>
        public override void CollectInstruments(Result result)
        {
            if (AnalogGenerator != null)
                result.AddInstrument("Stimulator", AnalogGenerator.Identity);

            if (SweepSampler != null)
                result.AddInstrument("Sampler", SweepSampler.Identity);

            if (display != null)
                result.AddInstrument("Display", display.Identity);
        }

        protected override void AddResponseDevices()
            => TestContext.Devices.Add("Display", display);

        /// <summary>
        /// A stopped state matches neither case in DoRun, so calls only return STOPPED until
        /// Restart.
        /// </summary>
        public override void Pause()
        {
            State = ResponseState.STOPPED;
        }

        public override void Restart()
        {
            State = ResponseState.RUNNING;
        }

        protected override void DoStart()
        {
            noArea = new Rectangle(0, 0, DisplayWidth / 2 - 1, DisplayHeight - 1);
            yesArea = new Rectangle(DisplayWidth / 2, 0, noArea.Width, noArea.Height);

            // The bitmap is disposed right after encoding, so the display receives only the PNG
            // bytes.
            using (Bitmap bitmap = CreateResponseScreen())
                display.Display(ToBytes(bitmap), Interface.DisplayAction.TOTAL, 0);

            State = ResponseState.RUNNING;
        }

        protected override ResponseState DoRun(StimulusChannel channel, double time, object currentResults)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            var estimate = Result.GetEstimate(channel.ID);

            try
            {
                switch (State)
                {
                    case ResponseState.RUNNING:
                        // Earlier clicks are cleared before the stimulus, so the FINISHED step
                        // waits for a click made after it.
                        display.ResetClick();

                        Stimulate(channel, currentResults);
                        // The pending test point is placed one time unit ahead, with unknown
                        // status, until the answer arrives.
                        estimate.TestPoint = new LabBench.Core.Data.Point(time + 1, channel.Intensity, PointStatus.UNKNOWN);

                        State = ResponseState.FINISHED;
                        break;
                    case ResponseState.FINISHED:
                        // Without a click the state stays FINISHED and each call returns it, so
                        // the next stimulus waits for an answer.
                        if (display.IsClicked)
                        {
                            var clicks = display.GetClickedPositions();

                            bool perceived = IsPerceived(clicks);

                            double intensity = channel.Intensity;

                            // No reaction time is measured here, hence NaN. The estimate becomes
                            // available once the channel reports completion.
                            estimate.Add(time, intensity, perceived, double.NaN, estimate.Function, CollectResponse());
                            channel.Update(perceived, Result.GetEstimate(channel.ID));
                            estimate.Available = channel.Complete;

                            State = ResponseState.RUNNING;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure in stimulation or recording is logged and the estimate is flagged,
                // then the cycle restarts with a new stimulus.
                Log.Error("Estimation failed [ " + ex.Message + " ] for channel [ " + channel.Name + " ]");

                State = ResponseState.RUNNING;
                estimate.Failed = true;

                UpdateFailedStates();
            }

            return State;
        }

        /// <summary>
        /// Click coordinates are scaled by the display size: X 0.75 and Y 0.5 on an 800 by 600
        /// display become pixel 600, 300, which lies inside YES. The first click inside either area
        /// decides. Clicks outside both areas are skipped, and if none hits an area the answer is
        /// no.
        /// </summary>
        public bool IsPerceived(IList<DisplayClick> clicks)
        {
            bool perceived = false;

            foreach (var click in clicks)
            {
                var point = new System.Drawing.Point((int)(DisplayWidth * click.X), (int)(DisplayHeight * click.Y));

                if (noArea.Contains(point))
                {
                    perceived = false;
                    break;
                }
                else if (yesArea.Contains(point))
                {
                    perceived = true;
                    break;
                }
            }

            return perceived;
        }

        public Bitmap CreateResponseScreen()
        {
            // Relies on the areas computed in DoStart. Before that, both rectangles are empty and
            // neither half is drawn.
            Bitmap image = new Bitmap(DisplayWidth, DisplayHeight);
            // The bitmap returned is owned by the caller.
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font("Arial", 16))
            using (SolidBrush fontbrush = new SolidBrush(Color.Black))
            using (StringFormat format = new StringFormat())
            {
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;

                g.FillRectangle(Brushes.Red, noArea);
                g.DrawString("NO", font, fontbrush, noArea, format);

                g.FillRectangle(Brushes.Green, yesArea);
                g.DrawString("YES", font, fontbrush, yesArea, format);
            }

            return image;
        }

        /// <summary>
        /// Encodes the image as PNG in memory and returns the bytes, leaving the image itself with
        /// the caller.
        /// </summary>
        public static byte[] ToBytes(Bitmap image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
