using System;

namespace rendalin.taltatro.fft
{
    /// <summary>
    /// Calculates spectra of enqueued sample blocks with one FFTCalculator; results are handed over
    /// in enqueue order.
    /// </summary>
    public class ParallelFFTCalculator : common.ParallelCalculator<common.TComplex[], double[]>
    {
        private FFTCalculator m_tFFTCalculator;

        public ParallelFFTCalculator()
            : this(new FFTCalculator())
        {
        }

        private ParallelFFTCalculator(FFTCalculator aFFTCalculator)
            : base(aFFTCalculator.Calculate)
        {
            m_tFFTCalculator = aFFTCalculator;
        }

        /// <summary>
        /// Number of complex samples per FFT and of values per result.
        /// </summary>
        public uint Size
        {
            get { return m_tFFTCalculator.Size; }
            set { m_tFFTCalculator.Size = value; }
        }

        /// <summary>
        /// Level in dB shown as 0.
        /// </summary>
        public double Base
        {
            get { return m_tFFTCalculator.Base; }
            set { m_tFFTCalculator.Base = value; }
        }

        /// <summary>
        /// Levels in dB from Base to Base + Range are shown as 0 .. 1.
        /// </summary>
        public double Range
        {
            get { return m_tFFTCalculator.Range; }
            set { m_tFFTCalculator.Range = value; }
        }
    }
}
