/*
 * Presents an amplifier as a voltage signal channel. The constructor copies the amplifier's ID,
 * name, range and signal, then subscribes to its gain changes. Each gain change re-reads Maximum
 * and Minimum from the amplifier. The range setters go through SetProperty, which raises Changed
 * with the property name only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NationalInstruments.DAQmx;


using LabBench.Interface;
using LabBench.Interface.Stimuli;

namespace LabBench.Instruments.DAQmx
{
    public class SignalChannel : ISignalChannel
    {
        public Signal Signal { get; }
        public event EventHandler<string> Changed;
        public SignalChannel(LabBench.Interface.Setup.Amplifier amplifier)
        {
            if (amplifier == null) throw new ArgumentNullException(nameof(amplifier));
            ID = amplifier.ID;
            Name = amplifier.Name;
            Unit = "V";
            // No handler can be attached to Changed yet, so setting the range inside the
            // constructor raises nothing that anyone sees.
            Maximum = amplifier.Maximum;
            Minimum = amplifier.Minimum;
            Signal = amplifier.Signal;
            // From here on, the range follows the amplifier's gain for as long as the subscription
            // lasts.
            amplifier.OnGainChanged += OnAmplifierGainChanged;

        }

        void OnAmplifierGainChanged(object sender, double gain)
        {
            // The gain argument is not used; the new range is read back from the amplifier itself.
            // A sender that is not an Amplifier is ignored.
            LabBench.Interface.Setup.Amplifier amplifier = sender as LabBench.Interface.Setup.Amplifier;
            if (amplifier != null)
            {
                Maximum = amplifier.Maximum;
                Minimum = amplifier.Minimum;
            }
        }

        private double _maximum;
        public double Maximum
        {
            get { return _maximum; }
            private set
            {
                SetProperty(ref _maximum, value, nameof(Maximum));
            }
        }
        private double _minimum;
        public double Minimum
        {
            get { return _minimum; }
            private set
            {
                SetProperty(ref _minimum, value, nameof(Minimum));
            }
        }
        /// <summary>
        /// The comparison uses default equality. For example, setting Maximum from 10 to 10 raises
        /// nothing, while setting it from 10 to 1 raises Changed with "Maximum".
        /// </summary>
        protected void SetProperty<T>(ref T field, T newValue, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;

                Changed?.Invoke(this, name);
            }
        }
        public string Name { get; }

        /// <summary>
        /// ID can be reassigned after construction, whereas Name and Unit are fixed. Unit is always
        /// "V".
        /// </summary>
        public string ID { get; set; }
        public string Unit { get; }
    }
}
