// Example: converts a WAV recording to PXGF beside it, reads the result back and prints its
// metadata and the frequency of the strongest bin of the spectrum of its first samples.
//   dotnet run --project example -- <file.wav> [carrier MHz]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using libpxgfnet;
using rendalin.taltatro.common;
using rendalin.taltatro.fft;
using rendalin.taltatro.pxgfutils;

namespace rendalin.taltatro.example
{
    internal static class Program
    {
        /// <summary>
        /// 4096 is a power of two, so the FFT calculator takes its radix-2 path rather than the
        /// direct sum; it is also the number of leading samples gathered for the spectrum.
        /// </summary>
        private const int FFT_SIZE = 4096;

        private static int Main(string[] aArgs)
        {
            double lCarrierMHz = 0;
            // One or two arguments are accepted, and a second one must parse as a float in the
            // invariant culture; without it the carrier stays 0 MHz.
            if (aArgs.Length < 1 || aArgs.Length > 2 ||
                (aArgs.Length == 2 && !double.TryParse(aArgs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lCarrierMHz)))
            {
                Console.Error.WriteLine("usage: example <file.wav> [carrier MHz]");
                // Exit code 2 marks a usage error, and 1 marks a file that is missing or cannot be
                // converted or opened.
                return 2;
            }
            string lWavPath = aArgs[0];
            if (!File.Exists(lWavPath))
            {
                Console.Error.WriteLine("No such file: " + lWavPath);
                return 1;
            }
            string lPxgfPath = Path.ChangeExtension(lWavPath, ".pxgf");

            try
            {
                Wav2PxgfConverter.ConvertSynchronous(lWavPath, lPxgfPath, (ulong)(lCarrierMHz * 1.0e12));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Not a WAV recording that can be converted: " + lWavPath + " (" + ex.Message + ")");
                return 1;
            }

            PxgfFileReader lReader = new PxgfFileReader();
            lReader.OpenFile(lPxgfPath);
            if (!lReader.IsFileOpen)
            {
                Console.Error.WriteLine("The converted file cannot be opened: " + lPxgfPath);
                return 1;
            }

            int lChunkCount = 0;
            TComplex[] lFirstSamples = new TComplex[0];
            // Read returns null once no whole chunk is left. Every chunk is counted, metadata
            // chunks included, and the reader keeps their values for the properties printed below.
            for (PxgfChunk lChunk = lReader.Read(); lChunk != null; lChunk = lReader.Read())
            {
                lChunkCount++;
                if (lFirstSamples.Length < FFT_SIZE)
                {
                    // Samples are appended across chunks until FFT_SIZE are held, and Take drops
                    // the surplus of the last chunk used.
                    lFirstSamples = lFirstSamples.Concat(lChunk.GetSamplesDouble()).Take(FFT_SIZE).ToArray();
                }
            }

            // SampleRate divided by 1e6 is printed as Hz, so the reader's rate is a million times
            // the rate in hertz.
            double lSampleRateHz = lReader.SampleRate / 1.0e6;
            Console.WriteLine("PXGF file:      " + lPxgfPath);
            Console.WriteLine("Sample rate:    " + lSampleRateHz.ToString("0.###", CultureInfo.InvariantCulture) + " Hz");
            Console.WriteLine("Bandwidth:      " + (lReader.Bandwidth / 1.0e6).ToString("0.###", CultureInfo.InvariantCulture) + " Hz");
            Console.WriteLine("Carrier:        " + (lReader.CarrierFrequency / 1.0e12).ToString("0.######", CultureInfo.InvariantCulture) + " MHz");
            Console.WriteLine("IQ packed:      " + lReader.IsIQPacked);
            Console.WriteLine("Length:         " + lReader.TotalSecs.ToString("0.###", CultureInfo.InvariantCulture) + " s");
            Console.WriteLine("Chunks:         " + lChunkCount);
            // The IQ flag is copied into a local because the spectrum step after CloseFile still
            // needs it.
            bool lIsIQPacked = lReader.IsIQPacked;
            lReader.CloseFile();

            // With fewer than FFT_SIZE samples, or no positive rate to scale the bins by, no
            // spectrum is computed.
            if (lFirstSamples.Length < FFT_SIZE || lSampleRateHz <= 0)
            {
                Console.WriteLine("Strongest bin:  the recording is too short for a spectrum");
                return 0;
            }

            ParallelFFTCalculator lFFT = new ParallelFFTCalculator() { Size = FFT_SIZE };
            double[] lSpectrum = null;
            // The callback stores the result in lSpectrum, and the wait on the next line comes
            // before lSpectrum is read.
            lFFT.EnqueueCalculation(lFirstSamples, System.Threading.Timeout.Infinite, aResult => lSpectrum = aResult);
            lFFT.WaitAllPendingTaks();

            // Zero frequency is in the middle of the spectrum. A real (not IQ) recording has a
            // mirrored spectrum, so its offset is shown without a sign.
            int lStrongest = Array.IndexOf(lSpectrum, lSpectrum.Max());
            // At 48000 Hz a peak at index 2148 gives (2148 - 2048) * 48000 / 4096 = 1171.875 Hz.
            double lOffsetHz = (lStrongest - FFT_SIZE / 2) * lSampleRateHz / FFT_SIZE;
            if (!lIsIQPacked)
            {
                lOffsetHz = Math.Abs(lOffsetHz);
            }
            // The offset is added to the carrier, so 100 MHz plus 1171.875 Hz prints as 100.001172
            // MHz.
            Console.WriteLine("Strongest bin:  " + lOffsetHz.ToString("0.#", CultureInfo.InvariantCulture) + " Hz from the carrier (" +
                              ((lCarrierMHz * 1.0e6 + lOffsetHz) / 1.0e6).ToString("0.######", CultureInfo.InvariantCulture) + " MHz)");
            return 0;
        }
    }
}
