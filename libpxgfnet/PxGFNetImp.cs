using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace libpxgfnet{
//--------------------------------------------------------------------------
//  Callbacks of the native device into the managed PxgfIODevice
//--------------------------------------------------------------------------
  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  internal unsafe delegate int ReadEventHandler(void* buffer, int aLength);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  internal unsafe delegate int WriteEventHandler(void* buffer, int aLength);

  [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
  internal delegate Boolean IsValidEventHandler();

//--------------------------------------------------------------------------
//  struct NativeImp
//--------------------------------------------------------------------------
  /// <summary>
  /// Native half of a PxgfIODevice: a libpxgf device (its first member, so a NativeImp* serves as a
  /// libpxgf.PxgfIODevice*) whose calls go to the managed device through function pointers made
  /// from its delegates. The managed device keeps the delegates alive.
  /// </summary>
  internal unsafe struct NativeImp{
    public libpxgf.PxgfIODevice m_tDevice;

    public static NativeImp* Create(ReadEventHandler aRead, WriteEventHandler aWrite, IsValidEventHandler aIsValid){
      NativeImp* lImp = (NativeImp*)NativeMemory.AllocZeroed((nuint)sizeof(NativeImp));
      lImp->m_tDevice.m_pRead    = (delegate* unmanaged[Cdecl]<void*, int, int>)Marshal.GetFunctionPointerForDelegate(aRead);
      lImp->m_tDevice.m_pWrite   = (delegate* unmanaged[Cdecl]<void*, int, int>)Marshal.GetFunctionPointerForDelegate(aWrite);
      lImp->m_tDevice.m_pIsValid = (delegate* unmanaged[Cdecl]<int>)Marshal.GetFunctionPointerForDelegate(aIsValid);
      return lImp;
    }

    public static void Delete(NativeImp* aImp){
      NativeMemory.Free(aImp);
    }
  }

//--------------------------------------------------------------------------
//  enum ByteOrder
//--------------------------------------------------------------------------
  /// <summary>
  /// Byte order of a PXGF stream; the members keep the numbers of libpxgf.ByteOrder.
  /// </summary>
  public enum ByteOrder{
    LE = 0,
    BE = 1
  }

//--------------------------------------------------------------------------
//  enum PxgfChunkType
//--------------------------------------------------------------------------
  /// <summary>
  /// The chunk types, as four-character codes with the first character in the high byte. The
  /// short names of the sample chunk types are aliases of the long ones.
  /// </summary>
  public enum PxgfChunkType{
    CarrierFrequency = 0x43465F5F, // "CF__"
    Bandwidth        = 0x42575F5F, // "BW__"
    SampleRate       = 0x53525F5F, // "SR__"
    IQPacked         = 0x53495150, // "SIQP"
    DBFS             = 0x44424653, // "DBFS"
    Text             = 0x5458545F, // "TXT_"
    SensorFloatIQ    = 0x53464951, // "SFIQ"
    SensorShortIQ    = 0x53534951, // "SSIQ"
    SensorFloatReal  = 0x5346525F, // "SFR_"
    SensorShortReal  = 0x5353525F, // "SSR_"
    SFIQ = SensorFloatIQ,
    SSIQ = SensorShortIQ,
    SFR  = SensorFloatReal,
    SSR  = SensorShortReal
  }

//--------------------------------------------------------------------------
//  class PxgfIODevice
//--------------------------------------------------------------------------
  public abstract partial class PxgfIODevice{
    protected unsafe PxgfIODevice(){
      m_tLocker              = new Object();
      m_tReadBuffer          = new Byte[0];
      m_tWriteBuffer         = new Byte[0];
      m_tReadEventHanlder    = _OnRead;
      m_tWriteEventHanlder   = _OnWrite;
      m_tIsValidEventHandler = _OnIsValid;
      m_pImp = NativeImp.Create(m_tReadEventHanlder, m_tWriteEventHanlder, m_tIsValidEventHandler);
    }

    ~PxgfIODevice(){
      Dispose(false);
    }

    private unsafe void _DisposeNative(){
      Monitor.Enter(m_tLocker);
      if (m_pImp != null) {
        NativeImp.Delete(m_pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_tLocker);
    }

    private void _FinalizeNative(){
      _DisposeNative();
    }
  }

//--------------------------------------------------------------------------
//  class PxgfChunk
//--------------------------------------------------------------------------
  public abstract partial class PxgfChunk{
    ~PxgfChunk(){
      Dispose(false);
    }

    public unsafe PxgfChunkType Type { get { return (PxgfChunkType)m_pImp->m_unType; } }

    private unsafe void _DisposeNative(){
      Monitor.Enter(m_Locker);
      if (m_pImp != null) {
        libpxgf.PxgfChunk.Delete(m_pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_Locker);
    }

    private void _FinalizeNative(){
      _DisposeNative();
    }

    /// <summary>
    /// A new native chunk of a sample type: its 64-bit timestamp (nanoseconds since
    /// MIN_PXGF_TIMESTAMP) and room for aSampleBytes of samples after it.
    /// </summary>
    internal static unsafe libpxgf.PxgfChunk* _NewSamples(PxgfChunkType aType, DateTime aTimestamp, Int32 aSampleBytes){
      libpxgf.PxgfChunk* lImp = libpxgf.PxgfChunk.Create((UInt32)aType, 8 + aSampleBytes);
      *(Int64*)lImp->m_pPayload = (aTimestamp - MIN_PXGF_TIMESTAMP).Ticks * 100;
      return lImp;
    }

    internal unsafe DateTime _Timestamp(){
      return MIN_PXGF_TIMESTAMP.AddTicks(*(Int64*)m_pImp->m_pPayload / 100);
    }

    /// <summary>The samples, after the timestamp.</summary>
    internal unsafe void* _Samples { get { return m_pImp->m_pPayload + 8; } }

    internal unsafe Int32 _SampleBytes { get { return m_pImp->m_nLength - 8; } }

    internal static void _CheckIndex(Int32 aIndex, Int32 aCount){
      if ((aIndex < 0) || (aIndex >= aCount)) {
        throw new ArgumentOutOfRangeException("aIndex");
      }
    }

    /// <summary>
    /// The managed chunk of a native one read from a stream; it takes the native chunk over.
    /// </summary>
    internal static unsafe PxgfChunk _Wrap(libpxgf.PxgfChunk* aImp){
      if (aImp == null) {
        return null;
      }
      switch ((PxgfChunkType)aImp->m_unType){
        case PxgfChunkType.CarrierFrequency: return new PxgfChunk_CF(aImp);
        case PxgfChunkType.Bandwidth:        return new PxgfChunk_BW(aImp);
        case PxgfChunkType.SampleRate:       return new PxgfChunk_SR(aImp);
        case PxgfChunkType.IQPacked:         return new PxgfChunk_SIQP(aImp);
        case PxgfChunkType.DBFS:             return new PxgfChunk_DBFS(aImp);
        case PxgfChunkType.Text:             return new PxgfChunk_TXT(aImp);
        case PxgfChunkType.SensorFloatIQ:    return new PxgfChunk_SFIQ(aImp);
        case PxgfChunkType.SensorShortIQ:    return new PxgfChunk_SSIQ(aImp);
        case PxgfChunkType.SensorFloatReal:  return new PxgfChunk_SFR(aImp);
        case PxgfChunkType.SensorShortReal:  return new PxgfChunk_SSR(aImp);
        default: throw new InvalidOperationException("Unknown chunk type");
      }
    }
  }

//--------------------------------------------------------------------------
//  class PxgfReader
//--------------------------------------------------------------------------
  public partial class PxgfReader{
    /// <summary>
    /// Returns the next chunk, or null when the device holds no whole chunk more, and keeps the
    /// metadata the chunk carries.
    /// </summary>
    public unsafe PxgfChunk Read(){
      PxgfChunk lChunk = PxgfChunk._Wrap(m_pImp->ReadChunk());
      if (lChunk != null) {
        switch (lChunk.Type){
          case PxgfChunkType.CarrierFrequency: m_unCarrierFrequency = ((PxgfChunk_CF)lChunk).CarrierFrequency; break;
          case PxgfChunkType.Bandwidth:        m_unBandwidth        = ((PxgfChunk_BW)lChunk).Bandwidth; break;
          case PxgfChunkType.SampleRate:       m_unSampleRate       = ((PxgfChunk_SR)lChunk).SampleRate; break;
          case PxgfChunkType.IQPacked:         m_boIQPacked         = ((PxgfChunk_SIQP)lChunk).IQPacked; break;
          case PxgfChunkType.DBFS:             m_unDBFS             = ((PxgfChunk_DBFS)lChunk).DBFS; break;
          case PxgfChunkType.Text:             m_strMessage         = ((PxgfChunk_TXT)lChunk).Message; break;
          default:                             m_tTimestamp         = lChunk._Timestamp(); break;
        }
      }
      return lChunk;
    }
  }
}
