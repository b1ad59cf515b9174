/*
 * Groups the channel count, sample rate and bit depth that WavFileWriter.OpenFile checks and
 * writes.
 */
namespace rendalin.taltatro.pxgfutils
{
   public struct WavFileFormat
   {
      public ushort ChannelCount { get; set; }
      public uint SampleRate { get; set; }
      public EWavFileBitsPerSample BitsPerSample { get; set; }
   }
}
