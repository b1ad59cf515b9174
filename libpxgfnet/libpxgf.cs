using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The native PXGF library, written in C#: raw blocks from NativeMemory, with the names the managed
// shell in PxGFNet.cs calls. A chunk on the wire is a 12-byte header (sync word, chunk type, payload
// length, each 32 bits) and its payload, all in the writer's byte order.
namespace libpxgf{
//--------------------------------------------------------------------------
//  enum ByteOrder
//--------------------------------------------------------------------------
  public enum ByteOrder{
    LE = 0,
    BE = 1
  }

//--------------------------------------------------------------------------
//  struct PxgfIODevice
//--------------------------------------------------------------------------
  /// <summary>
  /// A device is three function pointers; reads and writes give -1 while the device is not valid.
  /// </summary>
  public unsafe struct PxgfIODevice{
    public delegate* unmanaged[Cdecl]<void*, int, int> m_pRead;
    public delegate* unmanaged[Cdecl]<void*, int, int> m_pWrite;
    public delegate* unmanaged[Cdecl]<int> m_pIsValid;

    public bool IsValid(){
      return m_pIsValid() != 0;
    }

    public int Read(void* aBuffer, int aLength){
      return IsValid() ? m_pRead(aBuffer, aLength) : -1;
    }

    public int Write(void* aBuffer, int aLength){
      return IsValid() ? m_pWrite(aBuffer, aLength) : -1;
    }
  }

//--------------------------------------------------------------------------
//  struct PxgfChunk
//--------------------------------------------------------------------------
  /// <summary>
  /// One block: this header followed by the payload, whose values are held in the host's byte
  /// order. Chunk types are four-character codes, the first character in the high byte.
  /// </summary>
  public unsafe struct PxgfChunk{
    public const UInt32 SYNC_WORD          = 0xA1B2C3D4;
    public const Int32  HEADER_LENGTH      = 12;
    /// <summary>Far above any chunk the writers make; a larger length is taken for damaged bytes.</summary>
    public const Int32  MAX_PAYLOAD_LENGTH = 16 * 1024 * 1024;
    public const UInt32 TYPE_CF   = 0x43465F5F; // "CF__"
    public const UInt32 TYPE_BW   = 0x42575F5F; // "BW__"
    public const UInt32 TYPE_SR   = 0x53525F5F; // "SR__"
    public const UInt32 TYPE_SIQP = 0x53495150; // "SIQP"
    public const UInt32 TYPE_DBFS = 0x44424653; // "DBFS"
    public const UInt32 TYPE_TXT  = 0x5458545F; // "TXT_"
    public const UInt32 TYPE_SFIQ = 0x53464951; // "SFIQ"
    public const UInt32 TYPE_SSIQ = 0x53534951; // "SSIQ"
    public const UInt32 TYPE_SFR  = 0x5346525F; // "SFR_"
    public const UInt32 TYPE_SSR  = 0x5353525F; // "SSR_"
    public static readonly ByteOrder HOST_BYTE_ORDER = BitConverter.IsLittleEndian ? ByteOrder.LE : ByteOrder.BE;

    public UInt32 m_unType;
    public Int32  m_nLength;
    public byte*  m_pPayload;

    public static PxgfChunk* Create(UInt32 aType, Int32 aLength){
      PxgfChunk* lChunk = (PxgfChunk*)NativeMemory.AllocZeroed((nuint)(sizeof(PxgfChunk) + aLength));
      lChunk->m_unType   = aType;
      lChunk->m_nLength  = aLength;
      lChunk->m_pPayload = (byte*)(lChunk + 1);
      return lChunk;
    }

    public static void Delete(PxgfChunk* aChunk){
      NativeMemory.Free(aChunk);
    }

    public static UInt32 ToOrder(UInt32 aValue, ByteOrder aByteOrder){
      return (aByteOrder == HOST_BYTE_ORDER) ? aValue : BinaryPrimitives.ReverseEndianness(aValue);
    }

    /// <summary>
    /// The payload layout of a type: a first word (a value, or a sample chunk's 64-bit timestamp)
    /// and then words of aWord bytes (0: none). False for a type the format does not know, or a
    /// length that does not fit the type.
    /// </summary>
    public static bool Layout(UInt32 aType, Int32 aLength, out Int32 aFirst, out Int32 aWord){
      switch (aType){
        case TYPE_CF: case TYPE_BW: case TYPE_SR: aFirst = 8; aWord = 0; break;
        case TYPE_SIQP: case TYPE_DBFS:           aFirst = 4; aWord = 0; break;
        case TYPE_TXT:                            aFirst = 0; aWord = 1; break;
        case TYPE_SFIQ: case TYPE_SFR:            aFirst = 8; aWord = 4; break;
        case TYPE_SSIQ: case TYPE_SSR:            aFirst = 8; aWord = 2; break;
        default: aFirst = 0; aWord = 0; return false;
      }
      if ((aLength < aFirst) || (aLength > MAX_PAYLOAD_LENGTH)) {
        return false;
      }
      return (aWord == 0) ? (aLength == aFirst) : ((aLength - aFirst) % aWord == 0);
    }

    /// <summary>
    /// Reverses the byte order of every value of a payload in place.
    /// </summary>
    public static void SwapPayload(UInt32 aType, byte* aPayload, Int32 aLength){
      Int32 lFirst, lWord;
      Layout(aType, aLength, out lFirst, out lWord);
      new Span<byte>(aPayload, lFirst).Reverse();
      for (Int32 i = lFirst; (lWord > 1) && (i + lWord <= aLength); i += lWord) {
        new Span<byte>(aPayload + i, lWord).Reverse();
      }
    }
  }

//--------------------------------------------------------------------------
//  struct PxgfReader
//--------------------------------------------------------------------------
  /// <summary>
  /// Reads chunks from a device into a buffer that grows to the largest chunk met, skipping bytes
  /// up to the next valid header; the byte order of each chunk is taken from its sync word. Only
  /// the bytes of the next chunk are taken from the device.
  /// </summary>
  public unsafe struct PxgfReader{
    public struct Scanner{
      public Int32 m_nPos;
      public Int32 m_nEnd;
    }

    /// <summary>Bytes received from the device since construction or Reset.</summary>
    public Int32 m_nReceived;
    /// <summary>Number of chunks read since construction or Reset.</summary>
    public Int32 m_nLastSeqNumber;
    public Scanner scanner;
    public Int32 m_nBufferSize;
    /// <summary>Kept as given; no flag is defined.</summary>
    public Int32 m_nFlags;
    /// <summary>Byte order of the last chunk read, or the one given to Reset.</summary>
    public ByteOrder m_eByteOrder;
    public PxgfIODevice* m_pDevice;
    public byte* m_pBuffer;

    /// <summary>
    /// The shell asks for the size of the 32-bit native build; the block is never smaller than
    /// this struct.
    /// </summary>
    public static void* operator_new(nuint aSize){
      return NativeMemory.AllocZeroed(Math.Max(aSize, (nuint)sizeof(PxgfReader)));
    }

    public static void operator_delete(void* aBlock){
      NativeMemory.Free(aBlock);
    }

    public PxgfReader* libpxgf_PxgfReader_PxgfReader(PxgfIODevice* aDevice, Int32 aBufferSize, Int32 aFlags){
      m_pDevice     = aDevice;
      m_nBufferSize = aBufferSize;
      m_nFlags      = aFlags;
      m_pBuffer     = (byte*)NativeMemory.Alloc((nuint)aBufferSize);
      Reset(ByteOrder.LE);
      return (PxgfReader*)Unsafe.AsPointer(ref this);
    }

    public void libpxgf_PxgfReader___dtor(){
      NativeMemory.Free(m_pBuffer);
      m_pBuffer = null;
    }

    /// <summary>Drops the bytes held, so the next chunk is searched in what the device gives next.</summary>
    public void Reset(){
      m_nReceived      = 0;
      m_nLastSeqNumber = 0;
      scanner.m_nPos   = 0;
      scanner.m_nEnd   = 0;
    }

    public void Reset(ByteOrder aByteOrder){
      Reset();
      m_eByteOrder = aByteOrder;
    }

    /// <summary>
    /// Returns the next whole chunk (the caller owns it), or null when the device has no more
    /// bytes; a partial chunk stays held for the next call.
    /// </summary>
    public PxgfChunk* ReadChunk(){
      while (true) {
        Int32 lAvail = scanner.m_nEnd - scanner.m_nPos;
        Int32 lNeed  = PxgfChunk.HEADER_LENGTH;
        if (lAvail >= PxgfChunk.HEADER_LENGTH) {
          byte* lHeader = m_pBuffer + scanner.m_nPos;
          UInt32 lSync  = Unsafe.ReadUnaligned<UInt32>(lHeader);
          ByteOrder lOrder = PxgfChunk.HOST_BYTE_ORDER;
          if (lSync != PxgfChunk.SYNC_WORD) {
            lOrder = (lOrder == ByteOrder.LE) ? ByteOrder.BE : ByteOrder.LE;
          }
          UInt32 lType   = PxgfChunk.ToOrder(Unsafe.ReadUnaligned<UInt32>(lHeader + 4), lOrder);
          UInt32 lLength = PxgfChunk.ToOrder(Unsafe.ReadUnaligned<UInt32>(lHeader + 8), lOrder);
          Int32 lFirst, lWord;
          if ((PxgfChunk.ToOrder(lSync, lOrder) != PxgfChunk.SYNC_WORD) || (lLength > PxgfChunk.MAX_PAYLOAD_LENGTH) ||
              !PxgfChunk.Layout(lType, (Int32)lLength, out lFirst, out lWord)) {
            ++scanner.m_nPos;
            continue;
          }
          Int32 lSize = PxgfChunk.HEADER_LENGTH + (Int32)lLength;
          if (lAvail >= lSize) {
            PxgfChunk* lChunk = PxgfChunk.Create(lType, (Int32)lLength);
            Buffer.MemoryCopy(lHeader + PxgfChunk.HEADER_LENGTH, lChunk->m_pPayload, lLength, lLength);
            if (lOrder != PxgfChunk.HOST_BYTE_ORDER) {
              PxgfChunk.SwapPayload(lType, lChunk->m_pPayload, (Int32)lLength);
            }
            scanner.m_nPos += lSize;
            m_eByteOrder    = lOrder;
            ++m_nLastSeqNumber;
            return lChunk;
          }
          if (lSize > m_nBufferSize) {
            m_pBuffer     = (byte*)NativeMemory.Realloc(m_pBuffer, (nuint)lSize);
            m_nBufferSize = lSize;
          }
          lNeed = lSize;
        }
        // Keep the unscanned bytes at the start of the buffer and take from the device only what
        // the next header or chunk still needs, so the device stays at the end of the last chunk.
        new Span<byte>(m_pBuffer + scanner.m_nPos, lAvail).CopyTo(new Span<byte>(m_pBuffer, lAvail));
        scanner.m_nPos = 0;
        scanner.m_nEnd = lAvail;
        Int32 lRead = m_pDevice->Read(m_pBuffer + lAvail, lNeed - lAvail);
        if (lRead <= 0) {
          return null;
        }
        scanner.m_nEnd += lRead;
        m_nReceived    += lRead;
      }
    }
  }

//--------------------------------------------------------------------------
//  struct PxgfWriter
//--------------------------------------------------------------------------
  /// <summary>
  /// Collects chunks in its buffer, in its byte order, and writes them to the device on
  /// WriteFlush, or before a chunk that no longer fits. A chunk larger than the buffer is written
  /// on its own. What the device refuses is dropped.
  /// </summary>
  public unsafe struct PxgfWriter{
    public enum Operation{
      SYNCHRONOUS
    }

    /// <summary>Number of chunks written since construction or Reset.</summary>
    public Int32 m_nLastSeqNumber;
    public ByteOrder m_eByteOrder;
    public Int32 m_nBufferSize;
    public Int32 m_nFill;
    public PxgfIODevice* m_pDevice;
    public byte* m_pBuffer;

    /// <summary>
    /// The shell asks for the size of the 32-bit native build; the block is never smaller than
    /// this struct.
    /// </summary>
    public static void* operator_new(nuint aSize){
      return NativeMemory.AllocZeroed(Math.Max(aSize, (nuint)sizeof(PxgfWriter)));
    }

    public static void operator_delete(void* aBlock){
      NativeMemory.Free(aBlock);
    }

    public PxgfWriter* libpxgf_PxgfWriter_PxgfWriter(PxgfIODevice* aDevice, ByteOrder aByteOrder, Int32 aBufferSize){
      m_pDevice     = aDevice;
      m_eByteOrder  = aByteOrder;
      m_nBufferSize = aBufferSize;
      m_pBuffer     = (byte*)NativeMemory.Alloc((nuint)aBufferSize);
      Reset();
      return (PxgfWriter*)Unsafe.AsPointer(ref this);
    }

    public void libpxgf_PxgfWriter___dtor(){
      NativeMemory.Free(m_pBuffer);
      m_pBuffer = null;
    }

    /// <summary>Drops the chunks not yet flushed.</summary>
    public void Reset(){
      m_nFill          = 0;
      m_nLastSeqNumber = 0;
    }

    public void WriteChunk(PxgfChunk* aChunk){
      Int32 lSize = PxgfChunk.HEADER_LENGTH + aChunk->m_nLength;
      if (m_nFill + lSize > m_nBufferSize) {
        WriteFlush(Operation.SYNCHRONOUS);
      }
      byte* lDest = (lSize <= m_nBufferSize) ? (m_pBuffer + m_nFill) : (byte*)NativeMemory.Alloc((nuint)lSize);
      Unsafe.WriteUnaligned(lDest,     PxgfChunk.ToOrder(PxgfChunk.SYNC_WORD, m_eByteOrder));
      Unsafe.WriteUnaligned(lDest + 4, PxgfChunk.ToOrder(aChunk->m_unType, m_eByteOrder));
      Unsafe.WriteUnaligned(lDest + 8, PxgfChunk.ToOrder((UInt32)aChunk->m_nLength, m_eByteOrder));
      Buffer.MemoryCopy(aChunk->m_pPayload, lDest + PxgfChunk.HEADER_LENGTH, aChunk->m_nLength, aChunk->m_nLength);
      if (m_eByteOrder != PxgfChunk.HOST_BYTE_ORDER) {
        PxgfChunk.SwapPayload(aChunk->m_unType, lDest + PxgfChunk.HEADER_LENGTH, aChunk->m_nLength);
      }
      if (lSize <= m_nBufferSize) {
        m_nFill += lSize;
      }
      else {
        _WriteAll(lDest, lSize);
        NativeMemory.Free(lDest);
      }
      ++m_nLastSeqNumber;
    }

    public void WriteFlush(Operation aOperation){
      _WriteAll(m_pBuffer, m_nFill);
      m_nFill = 0;
    }

    /// <summary>Writes until the device has taken everything or refuses the rest.</summary>
    private void _WriteAll(byte* aData, Int32 aLength){
      while (aLength > 0) {
        Int32 lWritten = m_pDevice->Write(aData, aLength);
        if (lWritten <= 0) {
          break;
        }
        aData   += lWritten;
        aLength -= lWritten;
      }
    }
  }
}
