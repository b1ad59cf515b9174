using System;
using System.Linq;
using System.Collections.Generic;
using libpxgfnet;
using rendalin.taltatro.common;

namespace rendalin.taltatro.pxgfutils
{
	/// <summary>
	/// Class for creating PxGF chunks of 32-bit float real samples.
	/// </summary>
	public class ChunkBuilderSFR
	{
		#region Members
		
		/// <summary>
		/// Upper limit on real samples per chunk; a constructor argument of zero or above this
		/// falls back to it.
		/// </summary>
		public const uint MAX_SAMPLE_SETS_PER_CHUNK = 0x3FFB;

		/// <summary>
		/// Event to be called when chunk is built
		/// </summary>
		public event Action<PxgfChunk_SFR> ChunkBuilt;

		/// <summary>
		/// Raw memory buffers for chunk samples
		/// </summary>
		private float[] m_SampleBuffer;
		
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
			get { return m_SampleBufferIdx; }
		}
		
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// The chunk size is fixed for the builder's lifetime; 0 or any value over 0x3FFB gives a
		/// buffer of 0x3FFB samples.
		/// </summary>
		public ChunkBuilderSFR(uint aSamplesPerChunk = MAX_SAMPLE_SETS_PER_CHUNK)
		{
			// Flush() before any write stamps its chunk with this minimum timestamp.
			m_tLastReceivedTimestamp = PxgfChunk.MIN_PXGF_TIMESTAMP;
			if (aSamplesPerChunk == 0 || aSamplesPerChunk > MAX_SAMPLE_SETS_PER_CHUNK)
			{
				aSamplesPerChunk = MAX_SAMPLE_SETS_PER_CHUNK;
			}
			this.m_SampleBuffer = new float[aSamplesPerChunk];
			this.m_SampleBufferIdx = 0;
		}
		
		#endregion
		
		#region Write Methods
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<float> aSamples)
		{
			// Store the timestamp for flusing
			m_tLastReceivedTimestamp = aTimestamp;
			// The handler list is read once per call, so handlers attached mid-call apply from the
			// next call.
			var callback = ChunkBuilt; // Single point-of-access event pointer
			foreach (var sample in aSamples)
			{
				this.m_SampleBuffer[this.m_SampleBufferIdx++] = sample;
				if (m_SampleBufferIdx == m_SampleBuffer.Length)
				{
					// The index is reset before the handler runs, so the handler sees an empty
					// builder.
					m_SampleBufferIdx = 0;
					// With no handler attached, a full buffer is reset and its samples are
					// dropped.
					if (callback != null)
					{
						// A chunk carries the timestamp of the call that completed it.
						var chunk = new PxgfChunk_SFR(aTimestamp, m_SampleBuffer);
						callback(chunk);
					}
				}
			}
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexI16> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexf)aSample));
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexI32> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexf)aSample));
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplexf> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => aSample.I));
		}
		
		public void WriteSamples(DateTime aTimestamp, IEnumerable<TComplex> aSamples)
		{
			WriteSamples(aTimestamp, aSamples.Select((aSample) => (TComplexf)aSample));
		}
		
		public PxgfChunk_SFR Flush()
		{
			return Flush(m_tLastReceivedTimestamp);
		}
		
		public PxgfChunk_SFR Flush(DateTime aTimestamp)
		{
			// Takes only the filled part; an empty buffer yields a chunk with zero samples.
			var subset = m_SampleBuffer.Where((aSample, aIdx) => aIdx < m_SampleBufferIdx).ToArray();
			m_SampleBufferIdx = 0;
			return new PxgfChunk_SFR(aTimestamp, subset);
		}
		
		#endregion
	}
}
