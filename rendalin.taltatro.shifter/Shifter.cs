using System;
using rendalin.taltatro.common;

namespace rendalin.taltatro.shifter
{
    public class Shifter
    {
        #region Private variables
        /// <summary>
        /// Phase step in radians per sample. m_dPhase carries over between Shift calls so
        /// consecutive blocks join without a phase jump.
        /// </summary>
        double m_dInc = 0;
        double m_dPhase = 0;

        /// <summary>
        /// The current shift frequency in Hz
        /// </summary>
        double m_dFrequency = 0;

        /// <summary>
        /// The current sample rate in Hz
        /// </summary>
        double m_dSampleRate = 1;
        #endregion Private variables

        #region Construction
        /// <summary>
        /// Constructor for Shifter
        /// </summary>
        public Shifter()
        {
            m_dFrequency = 0;
            m_dSampleRate = 1;

            // With Frequency 0 the step is 0, so every shift factor is cos(0), sin(0), that is (1,
            // 0).
            _ResetParams();
        }

        #endregion Construction

        #region Public properties
        /// <summary>
        /// The frequency of the shift in Hz
        /// </summary>
        public double Frequency
        {
            get
            {
                return m_dFrequency;
            }
            set
            {
                // Assigning the current value again leaves the running phase alone; only a real
                // change restarts it at 0.
                if (m_dFrequency != value)
                {
                    m_dFrequency = value;
                    _ResetParams();
                }
            }
        }

        /// <summary>
        /// Get or set the current sample rate
        /// </summary>
        public double SampleRate
        {
            get
            {
                return m_dSampleRate;
            }
            set
            {
                if (m_dSampleRate != value)
                {
                    m_dSampleRate = value;
                    _ResetParams();
                }
            }
        }
        #endregion Public properties

        #region Private methods
        /// <summary>
        /// Private method that resets all the private variables - mostly used internally
        /// </summary>
        private void _ResetParams()
        {
            // For example, 1000 Hz at 48000 Hz gives 2π/48, about 0.1309 rad per sample. A
            // negative Frequency gives a negative step.
            m_dInc = 2.0 * Math.PI * Frequency / SampleRate;
            m_dPhase = 0;
        }
        #endregion Private methods

        #region Public methods
        /// <summary>
        /// Perform the shifting operation
        /// </summary>
        /// <param name="aSamples">The array of samples consisting of TComplex values</param>
        public void Shift(TComplex[] aSamples)
        {
            // Samples are overwritten in place.
            for (int i = 0; i < aSamples.Length; i++)
            {
                // Q uses the negated phase, so the factor turns opposite to the accumulated phase.
                TComplex cShift = new TComplex() { I = Math.Cos(m_dPhase), Q = Math.Sin(-m_dPhase) };
                aSamples[i] = aSamples[i] * cShift;

                // increment phase
                m_dPhase += m_dInc;

                // Wrap-around phase value if needed
                while (m_dPhase > (2 * Math.PI))
                {
                    // Keeps the phase within ±2π so it does not grow without bound over long
                    // streams. The lower loop handles negative steps.
                    m_dPhase -= (2 * Math.PI);
                }
                while (m_dPhase < (-2 * Math.PI))
                {
                    m_dPhase += (2 * Math.PI);
                }

            }
        }
        #endregion Public methods

    }
}
