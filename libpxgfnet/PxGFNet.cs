/*
 * Wraps native libpxgf reader, writer, chunk and IO device objects in disposable managed classes.
 * PxgfIODevice bridges native read, write and validity callbacks to the overridable OnRead,
 * OnWrite and OnIsValid by copying between native memory and reusable managed byte arrays.
 * PxgfReader and PxgfWriter each allocate raw native memory and run the native constructor on it,
 * passing the device's native pointer (Imp). Each wrapper tears down the same way: under its lock
 * it runs the native destructor, frees the memory and nulls the pointer, after which Reset, Write
 * and Flush must not be called.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using libpxgf;

namespace libpxgfnet{
//--------------------------------------------------------------------------
//  class PxgfIODevice
//--------------------------------------------------------------------------
  public abstract partial class PxgfIODevice : IDisposable{
    private object m_tLocker;
    private unsafe NativeImp* m_pImp;    
    private ReadEventHandler m_tReadEventHanlder;
    private WriteEventHandler m_tWriteEventHanlder;
    private IsValidEventHandler m_tIsValidEventHandler;
    /// <summary>
    /// Scratch arrays reused across callbacks; they only grow, so their Length can exceed the
    /// current request.
    /// </summary>
    private byte[] m_tReadBuffer;
    private byte[] m_tWriteBuffer;

    /// <summary>
    /// Native read callback: makes sure m_tReadBuffer holds aLength bytes (a 4096-byte request with
    /// a 1024-byte buffer reallocates it to 4096), lets the subclass fill it, then copies only the
    /// bytes reported back into native memory.
    /// </summary>
    private unsafe int _OnRead(void* buffer, int aLength){
      if ( aLength > 0 ) {
        if ( aLength > m_tReadBuffer.Length ) {
          m_tReadBuffer = new Byte[aLength];
        }
        int nReadLength = OnRead(m_tReadBuffer, aLength);
        // A count of 0, a negative count or one above aLength is reported as -1 and nothing is
        // copied, so native code never receives more than it asked for.
        if ( (0 < nReadLength) && ( nReadLength <= aLength) ) {
          IntPtr tDest = new IntPtr(buffer);
          Marshal.Copy(m_tReadBuffer, 0, tDest, nReadLength);
          return nReadLength;
        }
      }
      return -1;
    }

    /// <summary>
    /// Native write callback: copies aLength bytes from native memory into m_tWriteBuffer and
    /// returns the subclass's result unchanged; since the array may be longer than aLength, OnWrite
    /// must use aLength, not aBuffer.Length.
    /// </summary>
    private unsafe int _OnWrite(void* buffer, int aLength){
      if ( aLength > 0 ) {
        if ( aLength > m_tWriteBuffer.Length ) {
          m_tWriteBuffer = new Byte[aLength];
        }
        IntPtr tDest= new IntPtr(buffer);
        Marshal.Copy(tDest, m_tWriteBuffer, 0, aLength);
        return OnWrite(m_tWriteBuffer, aLength);
      }
      // Zero or negative lengths skip the subclass and return -1.
      return -1;
    }

    /// <summary>
    /// Reports valid only when the native object still exists and the subclass agrees; the pointer
    /// check is made under the lock, but OnIsValid runs after the lock is released.
    /// </summary>
    private unsafe bool _OnIsValid(){
      Boolean boReturn = true;
      Monitor.Enter(m_tLocker);     
      if (m_pImp == null) {
        boReturn = false;
      }
      Monitor.Exit(m_tLocker); 
      if ((boReturn == true) && (OnIsValid() == true)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The default implementations report failure (-1, false), so a subclass that does not override
    /// them rejects all I/O.
    /// </summary>
    protected virtual int OnRead(byte[] aBuffer, int aLength){
      return -1;
    }
    
    protected virtual int OnWrite(byte[] aBuffer, int aLength){
      return -1;
    }
    
    protected virtual Boolean OnIsValid(){
      return false;
    }

    internal unsafe NativeImp* Imp { get { return m_pImp; } }

    /// <summary>
    /// Managed-side entry points that call the subclass directly, without going through the native
    /// callbacks; read asks for the full array length.
    /// </summary>
    internal int read(byte[] aBuffer){
      return OnRead(aBuffer, aBuffer.Length);
    }
    
    internal int write(byte[] aBuffer, int aOffset, int aLength){
      // Copies the slice into an exact-size array so OnWrite sees the data at offset 0 with
      // tData.Length equal to aLength.
      byte[] tData = new byte[aLength];
      Buffer.BlockCopy(aBuffer, aOffset, tData, 0, aLength);
      return OnWrite(tData, tData.Length);
    }
    
    /// <summary>
    /// disposing is true when called from Dispose and false on the finalizer path; each branch
    /// releases the native part.
    /// </summary>
    protected virtual void Dispose(Boolean disposing){
      if (disposing) {
        _DisposeNative();
      }
      else {
        _FinalizeNative();  
      }
    }
    
    /// <summary>
    /// SuppressFinalize after the release so the finalizer path does not run a second teardown.
    /// </summary>
    public void Dispose(){
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
  
//--------------------------------------------------------------------------
//  class PxgfChunk
//--------------------------------------------------------------------------
  public abstract partial class PxgfChunk : IDisposable{ 
    public static UInt32 PXGFCHUNK_SYNC_WORD;
    public static Int32 PXGFCHUNK_HEADER_LENGTH;
    public static DateTime MIN_PXGF_TIMESTAMP;
    private object m_Locker;
    protected unsafe libpxgf.PxgfChunk* m_pImp;

    protected unsafe PxgfChunk(libpxgf.PxgfChunk* aImp) {
      m_pImp   = aImp;
      m_Locker = new Object();
    }

    internal unsafe libpxgf.PxgfChunk* Imp { get { return m_pImp; } }

    protected virtual void Dispose(Boolean disposing){
      if (disposing) {
        _DisposeNative();
      }
      else {
        _FinalizeNative();  
      }
    }
    
    public void Dispose(){
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Sets the shared constants once, before the type is first used.
    /// </summary>
    static PxgfChunk() {
      PXGFCHUNK_HEADER_LENGTH = 12;
      PXGFCHUNK_SYNC_WORD     = 2712847316; //0xA1B2C3D4
      MIN_PXGF_TIMESTAMP      = new DateTime(1970, 1, 1);
    }
  }
  
//--------------------------------------------------------------------------
//  class PxgfReader
  public partial class PxgfReader : IDisposable {
    private object m_tLocker;
    private unsafe libpxgf.PxgfReader *m_pImp;

    private DateTime m_tTimestamp;
    private UInt64   m_unBandwidth;
    private UInt64   m_unCarrierFrequency;
    private UInt32   m_unDBFS;
    private UInt64   m_unSampleRate;
    private Boolean  m_boIQPacked;
    private string   m_strMessage;
    
    private PxgfIODevice m_tDevice;

    /// <summary>
    /// Allocates a raw 52-byte native block, zeroes the counters and scanner positions, then runs
    /// the native constructor on it with the device's native pointer. If allocation returns null,
    /// m_pImp stays null; if the constructor throws, the raw block is freed in finally.
    /// </summary>
    public unsafe PxgfReader(PxgfIODevice aDevice){ 
      m_tDevice = aDevice;
      m_tLocker = new Object();
      libpxgf.PxgfReader *pImp = (libpxgf.PxgfReader*)libpxgf.PxgfReader.operator_new(52);
      Boolean boConstructed = false;
      libpxgf.PxgfReader *pResult;
      try{
        if (pImp != null){
          pImp->m_nReceived          = 0;
          pImp->m_nLastSeqNumber     = 0;
          pImp->scanner.m_nPos       = 0;
          pImp->scanner.m_nEnd       = 0;
          pResult = pImp->libpxgf_PxgfReader_PxgfReader((libpxgf.PxgfIODevice*)aDevice.Imp, 16384, 0);
        }
        else {
          pResult = null;
        }
        // Set only after the constructor call returns, which is how finally tells success from an
        // exception.
        boConstructed = true;
      } 
      finally {
        if (!boConstructed) {  
           libpxgf.PxgfReader.operator_delete(pImp);
        }
      }      
      m_pImp = pResult;
    }

    /// <summary>
    /// Runs the native destructor before operator_delete, then nulls m_pImp under the lock, so a
    /// second call finds null and does nothing.
    /// </summary>
    private unsafe void _DisposeNative(){
      Monitor.Enter(m_tLocker); 
      libpxgf.PxgfReader *pImp = m_pImp;
      if (pImp != null) {
        pImp->libpxgf_PxgfReader___dtor();
        libpxgf.PxgfReader.operator_delete(pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_tLocker);
    }

    /// <summary>
    /// Same steps as _DisposeNative, used on the finalizer path.
    /// </summary>
    private unsafe void _FinalizeNative(){ 
      Monitor.Enter(m_tLocker); 
      libpxgf.PxgfReader *pImp = m_pImp;
      if (pImp != null) {
        pImp->libpxgf_PxgfReader___dtor();
        libpxgf.PxgfReader.operator_delete(pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_tLocker);
    }
    
    /// <summary>
    /// Both overloads dereference m_pImp directly and so need a live native reader; after Dispose
    /// the pointer is null.
    /// </summary>
    public unsafe void Reset(ByteOrder aByteOrder){
      m_pImp->Reset((libpxgf.ByteOrder)aByteOrder);
    }
    
    public unsafe void Reset(){
      m_pImp->Reset();
    }

    internal unsafe libpxgf.PxgfReader* Imp { get { return m_pImp; } }

    protected virtual void Dispose(Boolean disposing){
      if (disposing) {
        _DisposeNative();
      }
      else {
        _FinalizeNative();  
      }
    }
    
    public void Dispose(){
      Dispose(true);
      GC.SuppressFinalize(this);
    }
   }

//--------------------------------------------------------------------------
//  class PxgfWriter    
  public class PxgfWriter : IDisposable{
    private object m_tLocker;
    private Int32  m_nBufferSize;
    private unsafe libpxgf.PxgfWriter *m_pImp;
    private PxgfIODevice m_tDevice;

    /// <summary>
    /// Same construction scheme as PxgfReader with a 24-byte native block; the managed ByteOrder is
    /// cast straight to the native enum, so both enums must share numeric values.
    /// </summary>
    public unsafe PxgfWriter(PxgfIODevice aDevice, ByteOrder byteOrder){
      m_tDevice = aDevice;
      m_tLocker = new Object();
      m_nBufferSize = 1024;
      libpxgf.PxgfWriter* pImp = (libpxgf.PxgfWriter*)libpxgf.PxgfWriter.operator_new(24);
      Boolean boConstructed = false;
      libpxgf.PxgfWriter* pResult;
      try {
        if (pImp != null) {
          pImp->m_nLastSeqNumber = 0;
          pResult = pImp->libpxgf_PxgfWriter_PxgfWriter((libpxgf.PxgfIODevice*)aDevice.Imp, (libpxgf.ByteOrder)byteOrder, 65536);
        }
        else {
          pResult = null;
        }
        boConstructed = true;
      }
      finally {
        if (!boConstructed) {
          libpxgf.PxgfWriter.operator_delete(pImp);
        }
      }
      m_pImp = pResult;
    }
    
    /// <summary>
    /// Identical to the other constructor except that the byte order is fixed to LE.
    /// </summary>
    public unsafe PxgfWriter(PxgfIODevice aDevice){
      m_tDevice = aDevice;
      m_tLocker = new Object();
      m_nBufferSize = 1024;
      libpxgf.PxgfWriter* pImp = (libpxgf.PxgfWriter*)libpxgf.PxgfWriter.operator_new(24);
      Boolean boConstructed = false;
      libpxgf.PxgfWriter* pResult;
      try {
        if (pImp != null) {
          pImp->m_nLastSeqNumber = 0;
          pResult = pImp->libpxgf_PxgfWriter_PxgfWriter((libpxgf.PxgfIODevice*)aDevice.Imp, libpxgf.ByteOrder.LE, 65536);
        }
        else {
          pResult = null;
        }
        boConstructed = true;
      }
      finally {
        if (!boConstructed) {
          libpxgf.PxgfWriter.operator_delete(pImp);
        }
      }
      m_pImp = pResult;
    }  

    /// <summary>
    /// Destructor, then free, then null under the lock, so repeated calls are harmless.
    /// </summary>
    private unsafe void _DisposeNative(){
      Monitor.Enter(m_tLocker);  
      libpxgf.PxgfWriter *pImp = m_pImp;
      if (pImp != null) {
        pImp->libpxgf_PxgfWriter___dtor();
        libpxgf.PxgfWriter.operator_delete(pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_tLocker);
    }

    /// <summary>
    /// Same steps as _DisposeNative, used on the finalizer path.
    /// </summary>
    private unsafe void _FinalizeNative(){ 
      Monitor.Enter(m_tLocker);  
      libpxgf.PxgfWriter *pImp = m_pImp;
      if (pImp != null) {
        pImp->libpxgf_PxgfWriter___dtor();
        libpxgf.PxgfWriter.operator_delete(pImp);
      }
      m_pImp = null;
      Monitor.Exit(m_tLocker);
    }

    public unsafe void Reset(){
      m_pImp->Reset();
    }
    
    /// <summary>
    /// Hands the chunk's native pointer to the native writer, then flushes synchronously only for
    /// the four listed chunk types; other types are not flushed here and go out with a later Flush
    /// or one of those types. Returns this so calls can be chained.
    /// </summary>
    public unsafe PxgfWriter Write(PxgfChunk aChunk){
      m_pImp->WriteChunk(aChunk.Imp);
      switch (aChunk.Type){
        case PxgfChunkType.SFIQ:
        case PxgfChunkType.SFR:
        case PxgfChunkType.SSIQ:
        case PxgfChunkType.SSR:
          m_pImp->WriteFlush(libpxgf.PxgfWriter.Operation.SYNCHRONOUS);
          break;     
      }
      return this;
    }

    /// <summary>
    /// Forces a synchronous flush whatever chunks were written; returns this for chaining.
    /// </summary>
    public unsafe PxgfWriter Flush(){
      m_pImp->WriteFlush(libpxgf.PxgfWriter.Operation.SYNCHRONOUS);
      return this;
    }
    
    internal unsafe libpxgf.PxgfWriter* Imp { get { return m_pImp; } }

    /// <summary>
    /// disposing selects Dispose versus finalizer path; both release the native writer.
    /// </summary>
    protected virtual void Dispose(Boolean disposing){
      if (disposing) {
        _DisposeNative();
      }
      else {
        _FinalizeNative();  
      }
    }
    
    public void Dispose(){
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
