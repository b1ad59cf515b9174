using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using libpxgfnet;
using rendalin.taltatro.common;

namespace rendalin.taltatro.pxgfutils
{
   public class WavFilePxgfReader : WavFileReader
   {
      //Converts byte to TComplexI16 content (I or Q)
      private static readonly Int16[] BYTE_TO_SHORT =
         Enumerable
            .Range(0, 256)
            .Select(aByte => (Int16)((aByte - 128) << 8))
            .ToArray();

      /// <summary>
      /// Decodes frame aSampleIdx of the raw bytes in aData into aSamples[aSampleIdx].
      /// _SetSampleReader picks one implementation per format.
      /// </summary>
      private delegate void ReadSampleEventHandler(TComplexI16[] aSamples, Int32 aSampleIdx,
                                                   Byte[] aData);

      /// <summary>
      /// Counts sample bytes consumed since the last full header. When it reaches ByteRate, a new
      /// header is due.
      /// </summary>
      private UInt32 m_unSinceLastHeader;
      /// <summary>
      /// Index of the next header chunk to return. It cycles 0 to 3, and a header phase ends when
      /// it wraps back to 0.
      /// </summary>
      private Int32 m_nHeaderIdx;
      private PxgfChunk[] m_tPxgfHeader;
      /// <summary>
      /// Stays null for any channel count other than 1 or 2, or for any bit depth other than the
      /// four handled below.
      /// </summary>
      private ReadSampleEventHandler m_tReadSample;

      public WavFilePxgfReader()
      {
         
      }

      public override void OpenFile(string aFile)
      {
         base.OpenFile(aFile);
         // Starting the counter at ByteRate makes the first Read calls return the header before
         // any samples.
         m_unSinceLastHeader = ByteRate; //Insert header at the start
         // Gives the rate in micro-hertz, so 48000 Hz becomes 48,000,000,000, which is why the
         // product is kept as UInt64.
         UInt64 ulSampleRateMicroHz = SampleRate*1000000UL;
         // The header chunks go out in this order: sample rate, centre frequency 0, bandwidth
         // equal to the sample rate, and an SIQP chunk built with true.
         m_tPxgfHeader = new PxgfChunk[]
                         {
                            new PxgfChunk_SR(ulSampleRateMicroHz),
                            new PxgfChunk_CF(0),
                            new PxgfChunk_BW(ulSampleRateMicroHz),
                            new PxgfChunk_SIQP(true)
                         };
         // Must run after base.OpenFile so that ChannelCount and BitsPerSample describe the file
         // just opened.
         _SetSampleReader();
      }

      /// <summary>
      /// Same as Read(aSampleCount), but hands the chunk back through aChunk and returns this so
      /// calls can be chained.
      /// </summary>
      public WavFilePxgfReader Read(UInt32 aSampleCount, out PxgfChunk aChunk)
      {
         if (!IsFileOpen)
         {
            throw new InvalidOperationException("A file must be opened first");
         }
         aChunk = Read(aSampleCount);
         return this;
      }

      /// <summary>
      /// Returns one header chunk per call while a header is due. Otherwise it returns a sample
      /// chunk of at most aSampleCount frames, or null when no whole frame is left.
      /// </summary>
      public PxgfChunk Read(UInt32 aSampleCount)
      {
         if (!IsFileOpen)
         {
            throw new InvalidOperationException("A file must be opened first");
         }
         PxgfChunk tReturn = null;
         if (m_unSinceLastHeader >= ByteRate)
         { //Insert header
            tReturn = m_tPxgfHeader[m_nHeaderIdx];
            // With four chunks the index runs 0, 1, 2, 3 and then wraps to 0. So the counter
            // resets only after the fourth chunk, and the branch above stays taken until then.
            m_nHeaderIdx = (m_nHeaderIdx + 1)%m_tPxgfHeader.Length;
            if (m_nHeaderIdx == 0)
            {
               m_unSinceLastHeader = 0;
            }
         }
         else
         { //Reads samples
            // The header counter grows by the change in file position, so it counts bytes actually
            // consumed rather than frames requested.
            Int64 lStartPosition = FilePosition;
            var samples = new TComplexI16[aSampleCount];
            // Returns fewer than aSampleCount samples near end of file; the chunk takes only
            // those, not the unfilled slots.
            Int32 nRead = _ReadSamples(samples);
            // No frame read means the end of the data. tReturn then stays null, which stops
            // GetChunkEnumerable.
            if (nRead > 0)
            {
               tReturn = new PxgfChunk_SSIQ(DateTime.UtcNow, samples.Take(nRead).ToArray());
               Int64 lChunkSize = FilePosition - lStartPosition;
               // With ByteRate 96000 and 1024 stereo 16-bit frames (4096 bytes) per chunk, the
               // counter reaches 98304 after 24 sample chunks, so the header recurs then.
               m_unSinceLastHeader += (UInt32) lChunkSize;
            }
         }
         return tReturn;
      }

      /// <summary>
      /// Yields chunks lazily, headers included. Each step moves the shared file position, so a
      /// second enumeration carries on from there instead of restarting.
      /// </summary>
      public IEnumerable<PxgfChunk> GetChunkEnumerable(UInt32 aSampleCount)
      {
         PxgfChunk lCurrent = Read(aSampleCount);
         while (lCurrent != null)
         {
            yield return lCurrent;
            lCurrent = Read(aSampleCount);
         }
      }

      /// <summary>
      /// Reads up to aSamples.Length frames as one byte block, then decodes each whole frame in
      /// order.
      /// </summary>
      private Int32 _ReadSamples(TComplexI16[] aSamples)
      {
         Byte[] aData = Read(SampleSetSize*aSamples.Length);
         // Integer division drops a trailing partial frame. For example, 10 bytes with a 4-byte
         // frame give 2 frames.
         Int32 nSampleCount = aData.Length/SampleSetSize;
         for (int i = 0; i < nSampleCount; ++i)
         {
            m_tReadSample(aSamples, i, aData);
         }
         return nSampleCount;
      }

      private void _SetSampleReader()
      {
         switch (ChannelCount)
         {
            case 1:
               switch (BitsPerSample)
               {
                  case EWavFileBitsPerSample._8:
                     m_tReadSample = _ReadSample_1_8;
                     break;
                  case EWavFileBitsPerSample._16:
                     m_tReadSample = _ReadSample_1_16;
                     break;
                  case EWavFileBitsPerSample._24:
                     m_tReadSample = _ReadSample_1_24;
                     break;
                  case EWavFileBitsPerSample._32:
                     m_tReadSample = _ReadSample_1_32;
                     break;
               }
               break;
            case 2:
               switch (BitsPerSample)
               {
                  case EWavFileBitsPerSample._8:
                     m_tReadSample = _ReadSample_2_8;
                     break;
                  case EWavFileBitsPerSample._16:
                     m_tReadSample = _ReadSample_2_16;
                     break;
                  case EWavFileBitsPerSample._24:
                     m_tReadSample = _ReadSample_2_24;
                     break;
                  case EWavFileBitsPerSample._32:
                     m_tReadSample = _ReadSample_2_32;
                     break;
               }
               break;
         }
      }

      #region Sample Readers

      /// <summary>
      /// 8-bit samples are unsigned, and the table maps each byte b to (b-128)&lt;&lt;8. So 128
      /// becomes 0, 255 becomes 32512 and 0 becomes -32768.
      /// </summary>
      private void _ReadSample_1_8(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         aSamples[aSampleIdx].I = BYTE_TO_SHORT[aData[nByteIdx]];
      }

      private void _ReadSample_2_8(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         aSamples[aSampleIdx].I = BYTE_TO_SHORT[aData[nByteIdx]];
         aSamples[aSampleIdx].Q = BYTE_TO_SHORT[aData[nByteIdx + 1]];
      }

      private void _ReadSample_1_16(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         // BitConverter reads in host byte order, which matches the little-endian WAV samples only
         // on little-endian machines.
         aSamples[aSampleIdx].I = BitConverter.ToInt16(aData, nByteIdx);
      }

      private void _ReadSample_2_16(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         aSamples[aSampleIdx].I = BitConverter.ToInt16(aData, nByteIdx);
         aSamples[aSampleIdx].Q = BitConverter.ToInt16(aData, nByteIdx + 2);
      }

      private void _ReadSample_1_24(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         // A zero low byte followed by the three sample bytes forms a little-endian Int32 equal to
         // the 24-bit value shifted left by 8, which puts the sign bit in bit 31.
         Byte[] aTemp = new byte[] {0, aData[nByteIdx], aData[nByteIdx + 1], aData[nByteIdx + 2]};
         // Scales the value to the range -1..1, then to Int16, truncating toward zero. For
         // example, 0x400000 becomes 0x40000000, which is 0.5, and gives 16383.
         Single fTemp = BitConverter.ToInt32(aTemp, 0)/(float)Int32.MaxValue;
         aSamples[aSampleIdx].I = (Int16) (fTemp*(Double) Int16.MaxValue);
      }

      private void _ReadSample_2_24(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         Byte[] aTemp = new byte[] {0, aData[nByteIdx], aData[nByteIdx + 1], aData[nByteIdx + 2]};
         var fTemp = BitConverter.ToInt32(aTemp, 0)/(float)Int32.MaxValue;
         aSamples[aSampleIdx].I = (Int16) (fTemp*(Double) Int16.MaxValue);
         // Q is decoded the same way from the second channel's three bytes at offset 3.
         aTemp = new byte[] {0, aData[nByteIdx + 3], aData[nByteIdx + 4], aData[nByteIdx + 5]};
         fTemp = BitConverter.ToInt32(aTemp, 0)/(float)Int32.MaxValue;
         aSamples[aSampleIdx].Q = (Int16) (fTemp*(Double) Int16.MaxValue);
      }

      private void _ReadSample_1_32(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         // The arithmetic shift keeps the top 16 bits with their sign, so 0x12345678 gives 0x1234.
         aSamples[aSampleIdx].I = (Int16) (BitConverter.ToInt32(aData, nByteIdx)
                                           >> 16);
      }

      private void _ReadSample_2_32(TComplexI16[] aSamples, Int32 aSampleIdx, Byte[] aData)
      {
         Int32 nByteIdx = aSampleIdx*SampleSetSize;
         aSamples[aSampleIdx].I = (Int16) (BitConverter.ToInt32(aData, nByteIdx)
                                           >> 16);
         // The second channel sits 4 bytes after the first.
         aSamples[aSampleIdx].Q = (Int16) (BitConverter.ToInt32(aData, nByteIdx + 4)
                                           >> 16);
      }

      #endregion
   }
}
