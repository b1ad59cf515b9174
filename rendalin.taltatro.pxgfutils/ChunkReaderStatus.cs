/*
 * Declares three states a chunk reader can be in: stopped, reading or paused.
 */
namespace rendalin.taltatro.pxgfutils
{
   public enum ChunkReaderStatus
   {
      Stop = 0,
      Read,
      ReadPause
   }
}
