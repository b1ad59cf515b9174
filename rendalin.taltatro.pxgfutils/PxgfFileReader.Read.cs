namespace rendalin.taltatro.pxgfutils
{
	using libpxgfnet;

	public partial class PxgfFileReader
	{
		/// <summary>
		/// Returns the next chunk of the open file, or null at its end. Value chunks set the
		/// matching metadata; sample chunks set Timestamp and add their duration to ReadSecs at the
		/// sample rate in force (micro-hertz). Samples read before any sample rate are counted once
		/// one arrives.
		/// </summary>
		public PxgfChunk Read()
		{
			if (!IsFileOpen)
			{
				return null;
			}

			PxgfChunk lChunk = m_tReader.Read();
			if (null != lChunk)
			{
				switch (lChunk.Type)
				{
					case PxgfChunkType.CarrierFrequency:
						CarrierFrequency = ((PxgfChunk_CF)lChunk).CarrierFrequency;
						break;
					case PxgfChunkType.Bandwidth:
						Bandwidth = ((PxgfChunk_BW)lChunk).Bandwidth;
						break;
					case PxgfChunkType.DBFS:
						dbFullScaleLevel = ((PxgfChunk_DBFS)lChunk).DBFS;
						break;
					case PxgfChunkType.IQPacked:
						IsIQPacked = ((PxgfChunk_SIQP)lChunk).IQPacked;
						break;
					case PxgfChunkType.Text:
						Text = ((PxgfChunk_TXT)lChunk).Message;
						break;
					case PxgfChunkType.SampleRate:
						SampleRate = ((PxgfChunk_SR)lChunk).SampleRate;
						if (0 < SampleRate)
						{
							ReadSecs += m_nNoSRSampleCount * 1000000.0d / SampleRate;
							m_nNoSRSampleCount = 0;
						}
						break;
					default:
						Timestamp = lChunk.GetTimestamp();
						if (0 < SampleRate)
						{
							ReadSecs += lChunk.GetSampleCount() * 1000000.0d / SampleRate;
						}
						else
						{
							m_nNoSRSampleCount += lChunk.GetSampleCount();
						}
						break;
				}
			}
			return lChunk;
		}
	}
}
