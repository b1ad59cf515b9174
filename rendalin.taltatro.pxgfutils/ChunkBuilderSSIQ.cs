using System;
using System.Linq;
using System.Collections.Generic;
using libpxgfnet;
using rendalin.taltatro.common;

namespace rendalin.taltatro.pxgfutils
{
	/// <summary>
	/// Class for creating PxGF chunks of IQ samples stored as two signed 16-bit integers.
	/// </summary>
	public class ChunkBuilderSSIQ
	{
		#region Members
		
		/// <summary>
		/// Upper limit on samples per chunk; a constructor argument of zero or above this falls
		/// back to it.
		/// </summary>
		public const uint MAX_SAMPLE_SETS_PER_CHUNK = 0x3FFB;

		/// <summary>
		/// Event to be called when chunk is built
		/// </summary>
		public event Action<PxgfChunk_SSIQ> ChunkBuilt;

		/// <summary>
		/// Raw memory buffers for chunk samples
		/// </summary>
		private TComplexI16[] m_SampleBuffer;
		
		/// <summary>
		/// Index into <see cref="m_SampleBuffer"/>
		/// </summary>
		private int m_SampleBufferIdx;

		/// <summary>
		/// Store the timestamp for the last received samples for flushing
		/// </summary>
		private DateTime m_tLastReceivedTimestamp;
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Get the number of samples currently in the buffer
		/// </summary>
		public int SampleCount
		{
			// Counts only samples not yet emitted as a full chunk, so it stays between 0 and the
			// chunk size minus one between calls.
			get { return m_SampleBufferIdx; }
		}
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// The chunk size is fixed for the builder's lifetime; for example, 0 or 0x4000 both give a
		/// buffer of 0x3FFB samples.
		/// </summary>
		public ChunkBuilderSSIQ(uint aSamplesPerChunk = MAX_SAMPLE_SETS_PER_CHUNK)
		{
			// Flush() before any write stamps its chunk with this minimum timestamp.
			m_tLastReceivedTimestamp = PxgfChunk.MIN_PXGF_TIMESTAMP;
			if (aSamplesPerChunk == 0 || aSamplesPerChunk > MAX_SAMPLE_SETS_PER_CHUNK)
			{
				aSamplesPerChunk = MAX_SAMPLE_SETS_PER_CHUNK;
			}
			this.m_SampleBuffer = new TComplexI16[aSamplesPerChunk];
			this.m_SampleBufferIdx = 0;
		}
		
		#endregion
		
		#region Write Methods
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexI16> aSamples)
		{
			// Store the timestamp for flusing
			m_tLastReceivedTimestamp = aTimestamp;
			// The handler list is read once per call, so handlers attached while samples are being
			// written take effect on the next call.
			var callback = ChunkBuilt; // Single point-of-access event pointer
			foreach (var sample in aSamples)
			{
				this.m_SampleBuffer[this.m_SampleBufferIdx++] = sample;
				if (m_SampleBufferIdx == m_SampleBuffer.Length)
				{
					// The index is reset before the handler runs, so a handler that calls Flush or
					// SampleCount sees an empty buffer.
					m_SampleBufferIdx = 0;
					// With no handler attached, a full buffer is still reset and its samples are
					// dropped.
					if (callback != null)
					{
						// A chunk takes the timestamp of the call that filled it, even when most
						// of its samples arrived in earlier calls.
						var chunk = new PxgfChunk_SSIQ(aTimestamp, m_SampleBuffer);
						callback(chunk);
					}
				}
			}
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexI32> aSamples)
		{
			// Every input type is converted to TComplexI16, and all samples go through the single
			// overload above.
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexI16)aSample));
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexf> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexI16)aSample));
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplex> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexI16)aSample));
		}
		
		public PxgfChunk_SSIQ Flush()
		{
			return Flush(m_tLastReceivedTimestamp);
		}
		
		public PxgfChunk_SSIQ Flush(DateTime aTimestamp)
		{
			// Takes only the filled part; an empty buffer yields a chunk with zero samples.
			var subset = m_SampleBuffer.Where((aSample, aIdx) => aIdx < m_SampleBufferIdx).ToArray();
			m_SampleBufferIdx = 0;
			return new PxgfChunk_SSIQ(aTimestamp, subset);
		}
		
		#endregion
	}
}
