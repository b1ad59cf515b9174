/*
 * Writes a PCM WAV file. OpenFile writes a 44-byte RIFF/WAVE header from the given format, with
 * zero placeholders for the RIFF size and data size, and records where those placeholders sit.
 * Write appends the caller's bytes unchanged, so they must already be interleaved in the declared
 * format, and it tracks their count and duration. CloseFile seeks back to patch both sizes from
 * the stream length and then closes the stream. OpenFile calls CloseFile first, so opening a new
 * file finishes the previous one.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text;
using rendalin.taltatro.common;

namespace rendalin.taltatro.pxgfutils
{
   /// <summary>
   /// Provides simple means to write *.wav files the standard way
   /// </summary>
   /// See http://en.wikipedia.org/wiki/WAV#Format_of_the_WAV_file_header
   public class WavFileWriter
   {
      private const Int16 PCM_FORMAT = 1;
      private FileStream m_tFileStream;
      private BinaryWriter m_tWriter;
      /// <summary>
      /// Offset of the RIFF size placeholder, which CloseFile overwrites.
      /// </summary>
      private Int64 m_lFileSizePosition;
      /// <summary>
      /// Offset of the data size placeholder, which CloseFile overwrites.
      /// </summary>
      private Int64 m_lDataSizePosition;
      /// <summary>
      /// Offset where sample data begins, which is 44 for this header. HeaderSize also returns it.
      /// </summary>
      private Int64 m_lDataStartPosition;

      /// <summary>
      /// Counts bytes passed to Write. CloseFile sizes the file from the stream length instead.
      /// </summary>
      public UInt32 DataSize { get; private set; }
      public UInt16 ChannelCount { get; private set; }
      public UInt32 SampleRate { get; private set; }
      public UInt32 ByteRate { get; private set; }
      /// <summary>
      /// Bytes per frame across all channels, the same value written as the block size.
      /// </summary>
      public UInt16 SampleSetSize { get; private set; }
      public EWavFileBitsPerSample BitsPerSample { get; private set; }

      public WavFileWriter()
      {
         File = String.Empty;
      }

      public void OpenFile(String aFile, Byte aChannelCount, UInt32 aSampleRate,
                           EWavFileBitsPerSample aBitsPerSample)
      {
         OpenFile(aFile,
                  new WavFileFormat
                  {
                     BitsPerSample = aBitsPerSample,
                     ChannelCount = aChannelCount,
                     SampleRate = aSampleRate
                  });
      }

      public void OpenFile(String aFile, WavFileFormat aFormat)
      {
         CloseFile();
         // ChannelCount is unsigned, so only zero fails here, and the same holds for the sample
         // rate below.
         if (aFormat.ChannelCount <= 0)
         {
            throw new ArgumentException("Provided channel count is invalid");
         }
         if (aFormat.SampleRate <= 0)
         {
            throw new ArgumentException("Provided sample rate is invalid");
         }
         // Rejects cast values outside 8, 16, 24 and 32, such as (EWavFileBitsPerSample)12.
         if (
            !Enum.GetValues(typeof (EWavFileBitsPerSample))
               .Cast<EWavFileBitsPerSample>()
               .Contains(aFormat.BitsPerSample))
         {
            throw new NotSupportedException(
               "Only 8,16,24,32 bits per sample wav files are supported");
         }

         // FileMode.Create replaces any existing file of that name.
         m_tFileStream = new FileStream(aFile, FileMode.Create);
         m_tWriter = new BinaryWriter(m_tFileStream);

         Int16 nBitsPerSample = (Int16) aFormat.BitsPerSample;

         //  RIFF HEADER  -------------------------------------------------------------------------
         m_tWriter.Write(Encoding.ASCII.GetBytes("RIFF"));
         m_lFileSizePosition = m_tFileStream.Position;
         m_tWriter.Write((Int32) 0);
         m_tWriter.Write(Encoding.ASCII.GetBytes("WAVE"));

         //  FMT  SUBCHUNK  -----------------------------------------------------------------------
         m_tWriter.Write(Encoding.ASCII.GetBytes("fmt "));
         // 16 is the size of the PCM fmt body written after it.
         m_tWriter.Write((Int32) 16);
         m_tWriter.Write(PCM_FORMAT);
         m_tWriter.Write((Int16) aFormat.ChannelCount);
         m_tWriter.Write((Int32) aFormat.SampleRate);
         // For example, 44100 Hz with 2 channels at 16 bits gives 176400 bytes per second.
         Int64 lByteRate = aFormat.SampleRate*aFormat.ChannelCount*nBitsPerSample/8;
         m_tWriter.Write((Int32) lByteRate);
         // Block size is bytes per frame, so 2 channels at 16 bits give 4.
         Int32 blockSize = aFormat.ChannelCount*(UInt16) aFormat.BitsPerSample/8;
         m_tWriter.Write((Int16) blockSize);
         m_tWriter.Write((Int16) aFormat.BitsPerSample);
         //  DATA  SUBCHUNK  ----------------------------------------------------------------------
         m_tWriter.Write(Encoding.ASCII.GetBytes("data"));
         m_lDataSizePosition = m_tFileStream.Position;
         // Everything written after this placeholder counts as sample data.
         m_tWriter.Write((Int32) 0);
         m_lDataStartPosition = m_tFileStream.Position;

         File = aFile;
         FileFormat = aFormat;
         ChannelCount = aFormat.ChannelCount;
         SampleRate = aFormat.SampleRate;
         SampleSetSize = (UInt16) (aFormat.ChannelCount*(UInt16) aFormat.BitsPerSample/8);
         ByteRate = aFormat.SampleRate*SampleSetSize;
         BitsPerSample = aFormat.BitsPerSample;
         WritenSecs = 0;
      }

      /// <summary>
      /// Patches the sizes and closes the stream if a file is open. In every case it resets all
      /// format properties to zero or empty.
      /// </summary>
      public void CloseFile()
      {
         if (IsFileOpen)
         {
            m_tWriter.Seek((Int32) m_lFileSizePosition, SeekOrigin.Begin);
            // The RIFF size leaves out the 8 bytes of "RIFF" and the size field itself. A 44-byte
            // header plus 1000 data bytes gives 1036.
            m_tWriter.Write((Int32) (m_tFileStream.Length - 8));
            m_tFileStream.Seek(m_lDataSizePosition, SeekOrigin.Begin);
            // The data size is every byte after the header.
            m_tWriter.Write((UInt32) (m_tFileStream.Length - m_lDataStartPosition));
            m_tFileStream.Flush();
            m_tFileStream.Close();
         }
         m_tFileStream = null;
         m_tWriter = null;

         DataSize = 0;
         ChannelCount = 0;
         SampleRate = 0;
         ByteRate = 0;
         SampleSetSize = 0;
         BitsPerSample = (EWavFileBitsPerSample) 0;
         WritenSecs = 0;
         File = String.Empty;
         FileFormat = new WavFileFormat();
      }

      public Boolean IsFileOpen
      {
         get { return m_tFileStream != null && m_tWriter != null; }
      }

      public WavFileFormat FileFormat { get; private set; }

      /// <param name="aData">Data to write</param>
      public void Write(Byte[] aData)
      {
         // Does nothing when no file is open.
         if (IsFileOpen)
         {
            m_tFileStream.Write(aData, 0, aData.Length);
            DataSize += (UInt32) aData.Length;
            // For example, 176400 bytes at a ByteRate of 176400 adds 1.0 second.
            WritenSecs += (double)aData.Length/ByteRate;
         }
      }

      public String File { get; private set; }

      /// <summary>
      /// File size in bytes
      /// </summary>
      public Int64 FileSize
      {
         get
         {
            if (IsFileOpen)
            {
               return m_tFileStream.Length;
            }
            return 0;
         }
      }

      public Int64 FilePosition
      {
         get
         {
            if (IsFileOpen)
            {
               return m_tFileStream.Position;
            }
            return 0;
         }
      }

      /// <summary>
      /// The bytes before the data, as in WavFileReader.
      /// </summary>
      public Int64 HeaderSize
      {
         get { return IsFileOpen ? m_lDataStartPosition : 0; }
      }

      public Int64 DataPosition
      {
         get
         {
            if (IsFileOpen)
            {
               // Bytes of sample data before the current stream position.
               return FilePosition - HeaderSize;
            }
            return 0;
         }
      }

      public Double WritenSecs { get; private set; }
   }

   //Valid bit depths -----------------------------------------------------------
   public enum EWavFileBitsPerSample : UInt16
   {
      /// <summary>
      /// Each value equals its bit count, and OpenFile casts it straight into the header fields and
      /// the size arithmetic.
      /// </summary>
      _8 = 8,
      _16 = 16,
      _24 = 24,
      _32 = 32
   }
}
