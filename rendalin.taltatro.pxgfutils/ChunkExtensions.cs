/*
 * Extension methods over libpxgfnet chunks and readers: they turn sample-bearing chunks into
 * complex numbers of four precisions, fetch single samples, counts and timestamps, stream every
 * chunk from a reader, and pack 16-bit complex series back into chunks. Each per-chunk method
 * switches on the chunk's Type across the same four sample kinds (float or short, IQ or real) and
 * casts to the matching chunk class. Short samples are divided by short.MaxValue to reach the
 * float scale, and float samples are multiplied by the integer maximum to go the other way. Other
 * chunk types give an empty sequence, zero, a caller-supplied default timestamp or an
 * ArgumentException, depending on the method.
 */
using libpxgfnet;
using System;
using System.Collections.Generic;
using System.Linq;
using rendalin.taltatro.common;

namespace rendalin.taltatro.pxgfutils
{
	/// <summary>
	/// Stateless helpers; every method works only on its arguments, so calls can be freely
	/// interleaved.
	/// </summary>
	public static class ChunkExtensions
   {
      #region Convert to TComplex
		/// <summary>
		/// Returns a list of all samples contained in the chunk as complex numbers with double precision.
		/// </summary>
		/// <param name="aChunk">The chunk to extract the samples from.</param>
		/// <returns>An IEnumerable<TComplex> containing the samples; empty if the chunk does not contain samples.</returns>
		public static IEnumerable<TComplex> GetSamplesDouble(this PxgfChunk aChunk)
		{
			// This is an iterator, so the switch runs only when enumeration starts; a null chunk
			// throws a NullReferenceException on the first MoveNext, not at the call.
			switch (aChunk.Type)
			{
				case PxgfChunkType.SensorFloatIQ:
					var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
					using (var lIEnum = lChunkSFIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSFIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplex() {I = lIEnum.Current, Q = lQEnum.Current};
					break;
				case PxgfChunkType.SensorShortIQ:
					var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
					// Each short part is divided by 32767, so 16384 becomes about 0.50002 and
					// -32768 becomes about -1.00003, just below -1.
					using (var lIEnum = lChunkSSIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSSIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplex() {I = (double)lIEnum.Current / short.MaxValue, Q = (double)lQEnum.Current / short.MaxValue};
					break;
				case PxgfChunkType.SensorFloatReal:
					var lChunkSFR = (PxgfChunk_SFR)aChunk;
					using (var lREnum = lChunkSFR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
						{
							// Real samples fill only I; Q is not assigned here.
							yield return new TComplex() {I = lREnum.Current};
						}
					break;
				case PxgfChunkType.SensorShortReal:
					var lChunkSSR = (PxgfChunk_SSR)aChunk;
					using (var lREnum = lChunkSSR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplex() {I = (double)lREnum.Current / short.MaxValue};

					break;
				// Chunks that carry no samples end the sequence without yielding anything.
				default:
					break;
			}      
      }
      #endregion

		#region Convert to TComplexf
		/// <summary>
		/// Returns a list of all samples contained in the chunk as complex numbers with single precision.
		/// </summary>
		/// <param name="aChunk">The chunk to extract the samples from.</param>
		/// <returns>An IEnumerable<TComplexf> containing the samples; empty if the chunk does not contain samples.</returns>
		public static IEnumerable<TComplexf> GetSamplesSingle(this PxgfChunk aChunk)
		{
			// Same dispatch and lockstep pairing as GetSamplesDouble, but the arithmetic and
			// results are single precision.
			switch (aChunk.Type)
			{
				case PxgfChunkType.SensorFloatIQ:
					var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
					using (var lIEnum = lChunkSFIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSFIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexf() { I = lIEnum.Current, Q = lQEnum.Current };
					break;
				case PxgfChunkType.SensorShortIQ:
					var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
					// The short value is cast to float before dividing, so the result is
					// fractional rather than an integer division that would yield 0 for most
					// samples.
					using (var lIEnum = lChunkSSIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSSIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexf() { I = (float)lIEnum.Current / short.MaxValue, Q = (float)lQEnum.Current / short.MaxValue };
					break;
				case PxgfChunkType.SensorFloatReal:
					var lChunkSFR = (PxgfChunk_SFR)aChunk;
					using (var lREnum = lChunkSFR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexf() { I = lREnum.Current };
					break;
				case PxgfChunkType.SensorShortReal:
					var lChunkSSR = (PxgfChunk_SSR)aChunk;
					using (var lREnum = lChunkSSR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexf() { I = (float)lREnum.Current / short.MaxValue };

					break;
				default:
					break;
			}			
		}
		#endregion

		#region Convert to TComplexI16
		/// <summary>
		/// Returns a list of all samples contained in the chunk as complex numbers with 16 bit integer parts.
		/// </summary>
		/// <param name="aChunk">The chunk to extract the samples from.</param>
		/// <returns>An IEnumerable<TComplexI16> containing the samples; empty if the chunk does not contain samples.</returns>
		public static IEnumerable<TComplexI16> GetSamplesI16(this PxgfChunk aChunk)
		{
			switch (aChunk.Type)
			{
				// Float input is scaled by 32767 and the cast truncates toward zero, so 0.5f gives
				// 16383.5 and then 16383.
				case PxgfChunkType.SensorFloatIQ:
					var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
					using (var lIEnum = lChunkSFIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSFIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexI16() { I = (short)(lIEnum.Current * short.MaxValue), Q = (short)(lQEnum.Current * short.MaxValue) };
					break;
				case PxgfChunkType.SensorShortIQ:
					var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
					// Short IQ data is already in the target format and passes through unchanged.
					using (var lIEnum = lChunkSSIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSSIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexI16() { I = lIEnum.Current, Q = lQEnum.Current };
					break;
				case PxgfChunkType.SensorFloatReal:
					var lChunkSFR = (PxgfChunk_SFR)aChunk;
					using (var lREnum = lChunkSFR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexI16() { I = (short)(lREnum.Current * short.MaxValue) };
					break;
				case PxgfChunkType.SensorShortReal:
					var lChunkSSR = (PxgfChunk_SSR)aChunk;
					using (var lREnum = lChunkSSR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexI16() { I = lREnum.Current };
					break;
				default:
					break;
			}
		}
		#endregion

		#region Convert to TComplexI32
		/// <summary>
		/// Returns a list of all samples contained in the chunk as complex numbers with 32 bit integer parts.
		/// </summary>
		/// <param name="aChunk">The chunk to extract the samples from.</param>
		/// <returns>An IEnumerable<TComplexI32> containing the samples; empty if the chunk does not contain samples.</returns>
		public static IEnumerable<TComplexI32> GetSamplesI32(this PxgfChunk aChunk)
		{
			// Float input is scaled toward the full int range and short input is shifted, so both
			// source kinds land on roughly the same 32-bit scale.
			switch (aChunk.Type)
			{
				case PxgfChunkType.SensorFloatIQ:
					var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
					// The float multiplication uses (float)int.MaxValue, which rounds to
					// 2147483648f; 0.5f therefore becomes 1073741824.
					using (var lIEnum = lChunkSFIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSFIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexI32() { I = (int)(lIEnum.Current * (float)int.MaxValue), Q = (int)(lQEnum.Current * (float)int.MaxValue) };
					break;
				case PxgfChunkType.SensorShortIQ:
					var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
					// The shift promotes each short to int and moves it into the upper 16 bits, so
					// 1 becomes 65536 and -1 becomes -65536; 32767 becomes 2147418112, close to
					// the float path's full scale.
					using (var lIEnum = lChunkSSIQ.ISamples.GetEnumerator())
					using (var lQEnum = lChunkSSIQ.QSamples.GetEnumerator())
						while (lIEnum.MoveNext() && lQEnum.MoveNext())
							yield return new TComplexI32() { I = lIEnum.Current << 16, Q = lQEnum.Current << 16 };
					break;
				case PxgfChunkType.SensorFloatReal:
					var lChunkSFR = (PxgfChunk_SFR)aChunk;
					using (var lREnum = lChunkSFR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexI32() { I = (int)(lREnum.Current * (float)int.MaxValue) };
					break;
				case PxgfChunkType.SensorShortReal:
					var lChunkSSR = (PxgfChunk_SSR)aChunk;
					using (var lREnum = lChunkSSR.RSamples.GetEnumerator())
						while (lREnum.MoveNext())
							yield return new TComplexI32() { I = lREnum.Current << 16 };
					break;
				default:
					break;
			}
		}
		#endregion

      /// <summary>
      /// Runs immediately rather than lazily, and throws for chunk types without samples; index
      /// bounds are left to the chunk's own indexer. IQ chunks are indexed twice, once for each
      /// part.
      /// </summary>
      public static TComplex GetSampleAt(this PxgfChunk aChunk, int aIndex)
      {
         switch (aChunk.Type)
         {
            case PxgfChunkType.SensorFloatIQ:
               var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
               return new TComplex() { I = lChunkSFIQ[aIndex].I, Q = lChunkSFIQ[aIndex].Q };
            case PxgfChunkType.SensorShortIQ:
               var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
               // Same normalisation by 32767 as GetSamplesDouble, applied to one sample.
               return new TComplex() { I = lChunkSSIQ[aIndex].I / (double)short.MaxValue, Q = lChunkSSIQ[aIndex].Q / (double)short.MaxValue };
            case PxgfChunkType.SensorFloatReal:
               var lChunkSFR = (PxgfChunk_SFR)aChunk;
               // A real sample fills only I.
               return new TComplex() { I = lChunkSFR[aIndex] };
            case PxgfChunkType.SensorShortReal:
               var lChunkSSR = (PxgfChunk_SSR)aChunk;
               return new TComplex() { I = lChunkSSR[aIndex] / (double)short.MaxValue };
            default:
               throw new ArgumentException("The given chunk does not contain samples");
         }
      }
      /// <summary>
      /// Single-precision counterpart of GetSampleAt, with the same exception for chunk types that
      /// hold no samples.
      /// </summary>
      public static TComplexf GetSampleSingleAt(this PxgfChunk aChunk, int aIndex)
      {
         switch (aChunk.Type)
         {
            case PxgfChunkType.SensorFloatIQ:
               var lChunkSFIQ = (PxgfChunk_SFIQ)aChunk;
               return new TComplexf() { I = lChunkSFIQ[aIndex].I, Q = lChunkSFIQ[aIndex].Q };
            case PxgfChunkType.SensorShortIQ:
               var lChunkSSIQ = (PxgfChunk_SSIQ)aChunk;
               // Dividing by (float)short.MaxValue makes the division fractional and keeps the
               // result in float.
               return new TComplexf() { I = lChunkSSIQ[aIndex].I / (float)short.MaxValue, Q = lChunkSSIQ[aIndex].Q / (float)short.MaxValue };
            case PxgfChunkType.SensorFloatReal:
               var lChunkSFR = (PxgfChunk_SFR)aChunk;
               return new TComplexf() { I = lChunkSFR[aIndex] };
            case PxgfChunkType.SensorShortReal:
               var lChunkSSR = (PxgfChunk_SSR)aChunk;
               return new TComplexf() { I = lChunkSSR[aIndex] / (float)short.MaxValue };
            default:
               throw new ArgumentException("The given chunk does not contain samples");
         }
      }
      

      #region Get all chunks from file
      /// <summary>
      /// Returns all remaining chunks from the file.
      /// </summary>
      /// <param name="aReader">An open PxgfReader.</param>
      /// <returns>A list of the remaining chunks.</returns>
      public static IEnumerable<PxgfChunk> GetChunks(this PxgfReader aReader)
      {
         // Each MoveNext performs one Read, and a null result ends the sequence, so the reader
         // must stay open until enumeration finishes; enumerating again continues from the
         // reader's current position.
         PxgfChunk lCurrent = aReader.Read();
         while (lCurrent != null)
         {
            yield return lCurrent;
            lCurrent = aReader.Read();
         }
      }
      #endregion

      #region Utils
      /// <summary>
      /// Returns 0 for chunk types without samples, which matches the empty sequences the
      /// GetSamples methods yield for them.
      /// </summary>
      public static int GetSampleCount(this PxgfChunk aChunk)
      {
         switch (aChunk.Type)
         {
            case PxgfChunkType.SensorFloatIQ:            
               return ((PxgfChunk_SFIQ)aChunk).SampleCount;            
            case PxgfChunkType.SensorShortIQ:
               return ((PxgfChunk_SSIQ)aChunk).SampleCount;
            case PxgfChunkType.SensorFloatReal:
               return ((PxgfChunk_SFR)aChunk).SampleCount;
            case PxgfChunkType.SensorShortReal:
               return ((PxgfChunk_SSR)aChunk).SampleCount;
            default:
               return 0;
         }
      } 
      #endregion

      #region Series to Chunks
      /// <summary>
      /// DateTime.UtcNow is read once, when this method is called, not when the chunks are
      /// enumerated.
      /// </summary>
      public static IEnumerable<PxgfChunk_SSIQ> GetChunks(this IEnumerable<TComplexI16> aSamples, int aSamplesPerChunk = 4000)
      {
         return GetChunks(aSamples, DateTime.UtcNow, aSamplesPerChunk);
      }
      public static IEnumerable<PxgfChunk_SSIQ> GetChunks(this IEnumerable<TComplexI16> aSamples, DateTime aTimestamp, int aSamplesPerChunk = 4000)
      {
         // Every chunk built from one series carries the same timestamp; each group produced by
         // Split becomes one chunk array, and nothing is built until the result is enumerated.
         foreach (var lSamples in aSamples.Split(aSamplesPerChunk))
            yield return new PxgfChunk_SSIQ(aTimestamp, lSamples.ToArray());
      } 
      #endregion

      #region Timestamp Utils
      /// <summary>
      /// True for exactly the four sample types that GetTimestamp reads a timestamp from.
      /// </summary>
      public static bool HasTimestamp(this PxgfChunk aChunk)
      {
         return aChunk.Type == PxgfChunkType.SensorFloatIQ ||
                aChunk.Type == PxgfChunkType.SensorShortIQ ||
                aChunk.Type == PxgfChunkType.SensorFloatReal ||
                aChunk.Type == PxgfChunkType.SensorShortReal;
      }
      /// <summary>
      /// For chunk types without a timestamp, aDefault is returned; when omitted it is
      /// DateTime.MinValue, so callers can test HasTimestamp first or pass their own sentinel.
      /// </summary>
      public static DateTime GetTimestamp(this PxgfChunk aChunk, DateTime aDefault = default(DateTime))
      {
         switch (aChunk.Type)
         {
            case PxgfChunkType.SensorFloatIQ:
               return ((PxgfChunk_SFIQ)aChunk).Timestamp;
            case PxgfChunkType.SensorShortIQ:
               return ((PxgfChunk_SSIQ)aChunk).Timestamp;
            case PxgfChunkType.SensorFloatReal:
               return ((PxgfChunk_SFR)aChunk).Timestamp;
            case PxgfChunkType.SensorShortReal:
               return ((PxgfChunk_SSR)aChunk).Timestamp;
            default:
               return aDefault;

         }
      } 
      #endregion
   }
}
