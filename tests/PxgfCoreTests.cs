/*
 * Exercises the PXGF writer and reader against an in-memory device that moves at most 1000 bytes
 * per call, so chunks must be assembled from several partial reads and writes. One round trip
 * writes every chunk type in each byte order, then checks the leading bytes and every decoded
 * field. Another splices damaged bytes between valid chunks and expects the reader to
 * resynchronise on the next chunk. A third rewinds the device and shows that Reset discards what
 * the reader already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using libpxgfnet;
using rendalin.taltatro.common;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class PxgfCoreTests
    {
        /// <summary>
        /// A stream in memory that takes and gives at most 1000 bytes a call, as sockets and files
        /// may.
        /// </summary>
        private class MemoryDevice : PxgfIODevice
        {
            /// <summary>
            /// Bytes is the whole stream. Position is the read cursor, advanced by OnRead and set
            /// back by tests to rewind. Writes always append, regardless of Position.
            /// </summary>
            public List<byte> Bytes = new List<byte>();
            public int Position;

            protected override int OnRead(byte[] aBuffer, int aLength)
            {
                // Takes the smallest of the request, the 1000-byte cap and what remains after
                // Position. With nothing left the count is zero or below, and -1 reports the end
                // of data. Example: with 2500 bytes, Position 2000 and a request of 4096, the
                // count is 500.
                int lCount = Math.Min(Math.Min(aLength, 1000), Bytes.Count - Position);
                if (lCount <= 0)
                    return -1;
                Bytes.CopyTo(Position, aBuffer, 0, lCount);
                Position += lCount;
                return lCount;
            }

            protected override int OnWrite(byte[] aBuffer, int aLength)
            {
                // Accepts only the first 1000 bytes and reports that count, so a caller must loop
                // to send a larger buffer.
                int lCount = Math.Min(aLength, 1000);
                Bytes.AddRange(aBuffer.Take(lCount));
                return lCount;
            }

            protected override bool OnIsValid()
            {
                return true;
            }
        }

        /// <summary>
        /// The timestamp carries sub-second ticks, so asserting equality after reading also checks
        /// that the fractional part survives the round trip.
        /// </summary>
        private static readonly DateTime TIMESTAMP = new DateTime(2024, 5, 6, 7, 8, 9).AddTicks(1234567);

        /// <summary>
        /// Writes the chunks in order to a fresh device and flushes, so all bytes are in Bytes
        /// before anything reads them. Position stays at zero, ready for a reader on the same
        /// device.
        /// </summary>
        private static MemoryDevice _Write(ByteOrder aByteOrder, params PxgfChunk[] aChunks)
        {
            var lDevice = new MemoryDevice();
            var lWriter = new PxgfWriter(lDevice, aByteOrder);
            foreach (var lChunk in aChunks)
                lWriter.Write(lChunk);
            lWriter.Flush();
            return lDevice;
        }

        private static List<PxgfChunk> _ReadAll(PxgfReader aReader)
        {
            var lChunks = new List<PxgfChunk>();
            // Reads until Read returns null, which these tests treat as the end of the stream.
            for (var lChunk = aReader.Read(); lChunk != null; lChunk = aReader.Read())
                lChunks.Add(lChunk);
            return lChunks;
        }

        [Theory]
        [InlineData(ByteOrder.LE, new byte[] { 0xD4, 0xC3, 0xB2, 0xA1, 0x5F, 0x5F, 0x46, 0x43 })]
        [InlineData(ByteOrder.BE, new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0x43, 0x46, 0x5F, 0x5F })]
        public void EveryChunkType_WrittenInEitherByteOrder_IsReadBackTheSame(ByteOrder aByteOrder, byte[] aFirstBytes)
        {
            // The float IQ chunk is the builders' largest (0x1FFD sets), beyond the reader's
            // first buffer and over several device calls.
            var lIQf = Enumerable.Range(0, 0x1FFD).Select(i => new TComplexf() { I = i * 0.5f, Q = -i / 3f }).ToArray();
            // The short extremes check that signed 16-bit samples keep their sign and full range.
            var lIQs = new[] { new TComplexI16() { I = 1, Q = -2 }, new TComplexI16() { I = short.MaxValue, Q = short.MinValue } };
            // float.Epsilon, the smallest positive float, checks that tiny values come back
            // unchanged.
            var lRf = new[] { 1.5f, -2.25f, float.Epsilon };
            var lRs = new short[] { -1, 258, short.MinValue };
            var lDevice = _Write(aByteOrder,
                new PxgfChunk_CF(123456789012345UL), new PxgfChunk_BW(48000000000UL), new PxgfChunk_SR(96000000000UL),
                new PxgfChunk_SIQP(true), new PxgfChunk_DBFS(0xDEADBEEF), new PxgfChunk_TXT("Grüße"),
                new PxgfChunk_SFIQ(TIMESTAMP, lIQf), new PxgfChunk_SSIQ(TIMESTAMP.AddSeconds(1), lIQs),
                new PxgfChunk_SFR(TIMESTAMP.AddSeconds(2), lRf), new PxgfChunk_SSR(TIMESTAMP.AddSeconds(3), lRs));
            // The stream must begin with the bytes given for this byte order.
            Assert.Equal(aFirstBytes, lDevice.Bytes.Take(8));

            // Reads from the same device; its Position is still zero because writing only
            // appended.
            var lChunks = _ReadAll(new PxgfReader(lDevice));

            Assert.Equal(new[] { PxgfChunkType.CarrierFrequency, PxgfChunkType.Bandwidth, PxgfChunkType.SampleRate,
                                 PxgfChunkType.IQPacked, PxgfChunkType.DBFS, PxgfChunkType.Text, PxgfChunkType.SFIQ,
                                 PxgfChunkType.SSIQ, PxgfChunkType.SFR, PxgfChunkType.SSR }, lChunks.Select(c => c.Type));
            Assert.Equal(123456789012345UL, ((PxgfChunk_CF)lChunks[0]).CarrierFrequency);
            Assert.Equal(48000000000UL, ((PxgfChunk_BW)lChunks[1]).Bandwidth);
            Assert.Equal(96000000000UL, ((PxgfChunk_SR)lChunks[2]).SampleRate);
            Assert.True(((PxgfChunk_SIQP)lChunks[3]).IQPacked);
            Assert.Equal(0xDEADBEEF, ((PxgfChunk_DBFS)lChunks[4]).DBFS);
            Assert.Equal("Grüße", ((PxgfChunk_TXT)lChunks[5]).Message);
            var lSFIQ = (PxgfChunk_SFIQ)lChunks[6];
            Assert.Equal(TIMESTAMP, lSFIQ.Timestamp);
            Assert.Equal(lIQf.Select(s => s.I), lSFIQ.ISamples);
            Assert.Equal(lIQf.Select(s => s.Q), lSFIQ.QSamples);
            var lSSIQ = (PxgfChunk_SSIQ)lChunks[7];
            Assert.Equal(TIMESTAMP.AddSeconds(1), lSSIQ.Timestamp);
            // SSIQ samples are compared through the indexer over SampleCount.
            Assert.Equal(lIQs, Enumerable.Range(0, lSSIQ.SampleCount).Select(i => lSSIQ[i]));
            var lSFR = (PxgfChunk_SFR)lChunks[8];
            Assert.Equal(TIMESTAMP.AddSeconds(2), lSFR.Timestamp);
            Assert.Equal(lRf, lSFR.RSamples);
            var lSSR = (PxgfChunk_SSR)lChunks[9];
            Assert.Equal(TIMESTAMP.AddSeconds(3), lSSR.Timestamp);
            Assert.Equal(lRs, lSSR.RSamples);
        }

        [Theory]
        [InlineData(ByteOrder.LE)]
        [InlineData(ByteOrder.BE)]
        public void DamagedBytesBetweenChunks_AreSkippedToTheNextChunk(ByteOrder aByteOrder)
        {
            // Two single-chunk streams are built separately and spliced so the reader sees a valid
            // chunk, damaged bytes, a valid chunk, and then the first chunk again.
            var lFirst = _Write(aByteOrder, new PxgfChunk_SR(1000UL)).Bytes;
            var lSecond = _Write(aByteOrder, new PxgfChunk_SSR(TIMESTAMP, new short[] { 7, 8 })).Bytes;
            var lDevice = new MemoryDevice();
            lDevice.Bytes.AddRange(lFirst);
            // Sync words with a length too large and one that does not fit the type, then half a
            // sync word.
            lDevice.Bytes.AddRange(new byte[] { 0x00, 0xA1, 0xB2, 0xC3, 0xD4, 0x53, 0x52, 0x5F, 0x5F, 0xFF, 0xFF, 0xFF, 0x7F, 1,
                                                0xD4, 0xC3, 0xB2, 0xA1, 0x5F, 0x5F, 0x52, 0x53, 0x04, 0x00, 0x00, 0x00, 0xD4, 0xC3 });
            lDevice.Bytes.AddRange(lSecond);
            lDevice.Bytes.AddRange(lFirst);

            var lChunks = _ReadAll(new PxgfReader(lDevice));

            // Only the three valid chunks come back, in order, with their fields intact, and the
            // damaged region yields no chunk.
            Assert.Equal(new[] { PxgfChunkType.SampleRate, PxgfChunkType.SSR, PxgfChunkType.SampleRate }, lChunks.Select(c => c.Type));
            Assert.Equal(new short[] { 7, 8 }, ((PxgfChunk_SSR)lChunks[1]).RSamples);
            Assert.Equal(1000UL, ((PxgfChunk_SR)lChunks[2]).SampleRate);
        }

        [Fact]
        public void Reset_DropsWhatTheReaderHolds()
        {
            var lDevice = _Write(ByteOrder.LE, new PxgfChunk_CF(1UL), new PxgfChunk_CF(2UL), new PxgfChunk_CF(3UL));
            var lReader = new PxgfReader(lDevice);
            Assert.Equal(1UL, ((PxgfChunk_CF)lReader.Read()).CarrierFrequency);

            // Seeking back, as PxgfFileReader does: without Reset the held chunks 2 and 3 would
            // come first.
            lDevice.Position = 0;
            lReader.Reset();

            // After the rewind and Reset, the full sequence comes back from chunk 1 with nothing
            // repeated or lost.
            Assert.Equal(new[] { 1UL, 2UL, 3UL }, _ReadAll(lReader).Select(c => ((PxgfChunk_CF)c).CarrierFrequency));
        }
    }
}
