/*
 * Enumerates the chunks of an already open pxgf file that lie between a start and a stop byte
 * position. The constructor checks and clamps the range, then seeks the reader to the start. Each
 * MoveNext reads one chunk through the reader, which the caller passes in and keeps owning. The
 * reader's FilePosition is the enumerator's cursor, so any other code that moves it changes where
 * the next read happens. Dispose does nothing, and the reader stays open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using rendalin.taltatro.pxgfutils;
using libpxgfnet;

namespace rendalin.taltatro.taltatroediting
{
    public class PxgfFileEnumerator : IEnumerator<PxgfChunk>
    {
        private PxgfChunk m_tCurrentChunk;
        private PxgfFileReader m_tFileReader;
        private long m_lStartPosition;
        private long m_lStopPosition;

        #region CONSTRUCTOR

        public PxgfFileEnumerator(PxgfFileReader aFileReader, long aStartPosition = -1, long aStopPosition = -1)
        {
            m_tCurrentChunk = null;
            m_tFileReader = aFileReader;

            if (!aFileReader.IsFileOpen)
                throw new InvalidOperationException("The open file is invalid.");

            // Example with FileSize 500: start -5 and stop -1 become 0 and 500, while start 200
            // and stop 100 become 200 and 200, which the check below then rejects.
            if (aStartPosition < 0)
                aStartPosition = 0;

            if (aStartPosition > aFileReader.FileSize)
                aStartPosition = aFileReader.FileSize;

            if (aStopPosition < 0)
                aStopPosition = aFileReader.FileSize;

            if (aStopPosition < aStartPosition)
                aStopPosition = aStartPosition;

            if (aStopPosition > aFileReader.FileSize)
                aStopPosition = aFileReader.FileSize;

            m_lStartPosition = aStartPosition;
            m_lStopPosition = aStopPosition;

            // An empty range is refused, including every range in a zero-length file.
            if (m_lStartPosition >= m_lStopPosition)
                throw new ArgumentException("The file start/end positions are invalid.");

            m_tFileReader.FilePosition = m_lStartPosition;

            
        }

        #endregion

        #region IDisposable Interface

        void IDisposable.Dispose()
        {
           
        }

        #endregion

        /// <summary>
        /// If true, will cycle from the start again upon reaching the end
        /// </summary>
        public bool Loop { get; set; }

        #region IEnumerator<PxgfChunk> Interface

        public PxgfChunk Current
        {
            get 
            {
                return m_tCurrentChunk;
            }
        }

        #endregion

        #region IEnumerator Interface

        object System.Collections.IEnumerator.Current
        {
            get 
            {
                return m_tCurrentChunk;
            }
        }

        public bool MoveNext()
        {
            if (!m_tFileReader.IsFileOpen)
                return false;

            // Only the chunk's starting position is compared with the stop, so a chunk that begins
            // before the stop is read in full even if it runs past it. When Loop is set, this
            // method keeps returning true for as long as the file stays open.
            if (m_tFileReader.FilePosition >= m_lStopPosition)
            {
                if (Loop)
                {
                    m_tFileReader.FilePosition = m_lStartPosition;
                }
                else
                {
                    return false;
                }
            }
            m_tCurrentChunk = m_tFileReader.Read();
            return true;
        }

        /// <summary>
        /// Current stays null until the next MoveNext.
        /// </summary>
        public void Reset()
        {
            m_tCurrentChunk = null;
            m_tFileReader.FilePosition = m_lStartPosition;
        }

        #endregion
    }
}
