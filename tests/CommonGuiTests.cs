/*
 * Writes pixel rows into a ScrollingARGBBitmapBuffer and reads back what it shows. The test checks
 * that only complete rows appear, that just the newest rows stay, oldest first, and that Clear
 * empties the buffer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using rendalin.taltatro.commongui;
using Xunit;

namespace rendalin.taltatro.tests
{
    public class CommonGuiTests
    {
        private static uint[] Visible(ScrollingARGBBitmapBuffer aBuffer)
        {
            // ByteCount covers only the rows shown so far, four bytes a pixel. The ints are recast
            // to uint so they compare with the ARGB values written.
            int[] lPixels = new int[aBuffer.ByteCount / 4];
            Marshal.Copy(aBuffer.Buffer, lPixels, 0, lPixels.Length);
            return lPixels.Select(p => (uint)p).ToArray();
        }

        [Fact]
        public void ScrollingBufferKeepsTheNewestRowsInOrder()
        {
            ScrollingARGBBitmapBuffer lBuffer = new ScrollingARGBBitmapBuffer();
            int lChanges = 0;
            lBuffer.BufferChanged += (s, e) => lChanges++;
            lBuffer.Reset(2, 3, 96, 96);

            // a partial row is not shown until its last pixel arrives, and no change is raised
            lBuffer.WritePixels(new uint[] { 10 });
            Assert.Equal(0, lBuffer.LineCount);
            Assert.Equal(0, lChanges);
            lBuffer.WritePixels(new uint[] { 11, 20, 21 });
            Assert.Equal(new uint[] { 10, 11, 20, 21 }, Visible(lBuffer));
            Assert.Equal(1, lChanges);

            // scrolling far past the height: always the newest three rows, oldest first
            for (uint lRow = 3; lRow <= 20; lRow++)
            {
                lBuffer.WritePixels(new uint[] { lRow * 10, lRow * 10 + 1 });
                // lFirst is the oldest row still shown: for lRow 3, Math.Max(1, 1) gives rows 1 to
                // 3; for lRow 20, rows 18 to 20. The loop starts at 3, so the uint subtraction
                // never wraps.
                uint lFirst = Math.Max(1, lRow - 2);
                Assert.Equal(Enumerable.Range((int)lFirst, (int)(lRow - lFirst + 1)).SelectMany(r => new uint[] { (uint)r * 10, (uint)r * 10 + 1 }), Visible(lBuffer));
            }
            // Once full, the shown bytes are exactly three rows of Stride.
            Assert.Equal(3 * lBuffer.Stride, lBuffer.ByteCount);

            lBuffer.Clear();
            Assert.Equal(0, lBuffer.LineCount);
            lBuffer.WritePixels(new uint[] { 7, 8 });
            Assert.Equal(new uint[] { 7, 8 }, Visible(lBuffer));
        }
    }
}
