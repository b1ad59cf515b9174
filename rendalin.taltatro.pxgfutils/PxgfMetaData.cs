/*
 * Value snapshot of the stream metadata, filled by PxgfFileReader.GetCurrentMetaData so callers
 * can keep one copy.
 */
namespace rendalin.taltatro.pxgfutils
{
	using System;

	public struct PxgfMetaData
	{
		public DateTime Timestamp { get; set; }
		public ulong Bandwidth { get; set; }
		public ulong CarrierFrequency { get; set; }
		public uint dbFullScaleLevel { get; set; }
		public bool IsIQPacked { get; set; }
		public ulong SampleRate { get; set; }
		public string Text { get; set; }
	}
}
