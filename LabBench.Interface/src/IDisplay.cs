using System.Collections.Generic;

namespace LabBench.Interface
{
    /// <summary>
    /// A touch display.
    /// </summary>
    public interface IDisplay : IInstrument
    {
        /// <summary>
        /// Shows a PNG image.
        /// </summary>
        void Display(byte[] png, DisplayAction action, int argument);

        /// <summary>
        /// Forgets the touches so far.
        /// </summary>
        void ResetClick();

        /// <summary>
        /// True when the display has been touched since ResetClick.
        /// </summary>
        bool IsClicked { get; }

        IList<DisplayClick> GetClickedPositions();
    }
}
