/*
 * Managed chunk classes, each over a native libpxgf chunk block whose payload holds its value. A
 * public constructor allocates the block with the payload length its type needs and writes the
 * value. An internal one takes over a block that PxgfChunk._Wrap builds from a chunk the reader
 * returned. Getters read the payload in place, in host byte order, because the reader swaps
 * incoming payloads and the writer swaps outgoing ones. Sample chunks put an 8-byte timestamp
 * first, and their counts and indexers divide the remaining bytes by the sample size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using rendalin.taltatro.common;

namespace libpxgfnet{
//--------------------------------------------------------------------------
//  Value chunks: frequencies, bandwidth and sample rate in micro-hertz
//--------------------------------------------------------------------------
  public class PxgfChunk_CF : PxgfChunk{
    /// <summary>
    /// The 8-byte payload is the length libpxgf.PxgfChunk.Layout demands for this type, so
    /// SwapPayload reverses it as one 64-bit value when the writer's byte order differs from the
    /// host's.
    /// </summary>
    public unsafe PxgfChunk_CF(UInt64 aCarrierFrequency) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.CarrierFrequency, 8)){
      *(UInt64*)m_pImp->m_pPayload = aCarrierFrequency;
    }

    /// <summary>
    /// Takes over a block from _Wrap; the reader has already checked its length against the type,
    /// so the getter can read all 8 bytes.
    /// </summary>
    internal unsafe PxgfChunk_CF(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public unsafe UInt64 CarrierFrequency { get { return *(UInt64*)m_pImp->m_pPayload; } }
  }

  public class PxgfChunk_BW : PxgfChunk{
    public unsafe PxgfChunk_BW(UInt64 aBandwidth) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.Bandwidth, 8)){
      *(UInt64*)m_pImp->m_pPayload = aBandwidth;
    }

    internal unsafe PxgfChunk_BW(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public unsafe UInt64 Bandwidth { get { return *(UInt64*)m_pImp->m_pPayload; } }
  }

  public class PxgfChunk_SR : PxgfChunk{
    public unsafe PxgfChunk_SR(UInt64 aSampleRate) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.SampleRate, 8)){
      *(UInt64*)m_pImp->m_pPayload = aSampleRate;
    }

    internal unsafe PxgfChunk_SR(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public unsafe UInt64 SampleRate { get { return *(UInt64*)m_pImp->m_pPayload; } }
  }

  /// <summary>
  /// Whether the samples are IQ pairs; stored as a 32-bit 1 or 0.
  /// </summary>
  public class PxgfChunk_SIQP : PxgfChunk{
    public unsafe PxgfChunk_SIQP(Boolean aIQPacked) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.IQPacked, 4)){
      *(UInt32*)m_pImp->m_pPayload = aIQPacked ? 1u : 0u;
    }

    internal unsafe PxgfChunk_SIQP(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    /// <summary>
    /// Any nonzero word reads as true, not only the 1 the constructor stores.
    /// </summary>
    public unsafe Boolean IQPacked { get { return *(UInt32*)m_pImp->m_pPayload != 0; } }
  }

  public class PxgfChunk_DBFS : PxgfChunk{
    public unsafe PxgfChunk_DBFS(UInt32 aDBFS) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.DBFS, 4)){
      *(UInt32*)m_pImp->m_pPayload = aDBFS;
    }

    internal unsafe PxgfChunk_DBFS(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public unsafe UInt32 DBFS { get { return *(UInt32*)m_pImp->m_pPayload; } }
  }

  /// <summary>
  /// A text message, stored as UTF-8 bytes.
  /// </summary>
  public class PxgfChunk_TXT : PxgfChunk{
    /// <summary>
    /// The payload length is the UTF-8 byte count, not the character count: "añb" takes 4 bytes. An
    /// empty message gives an empty payload, which Layout accepts for this type.
    /// </summary>
    public unsafe PxgfChunk_TXT(String aMessage) : base(libpxgf.PxgfChunk.Create((UInt32)PxgfChunkType.Text, Encoding.UTF8.GetByteCount(aMessage))){
      Encoding.UTF8.GetBytes(aMessage, new Span<byte>(m_pImp->m_pPayload, m_pImp->m_nLength));
    }

    internal unsafe PxgfChunk_TXT(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public unsafe String Message {
      get {
        String lMessage = Encoding.UTF8.GetString(m_pImp->m_pPayload, m_pImp->m_nLength);
        // The finalizer frees the payload, so the chunk must stay reachable until decoding ends.
        GC.KeepAlive(this);
        return lMessage;
      }
    }
  }

//--------------------------------------------------------------------------
//  Sample chunks: a 64-bit timestamp, then the samples (I and Q interleaved for IQ)
//--------------------------------------------------------------------------
  /// <summary>
  /// IQ samples as two 32-bit floats. The constructor copies the samples.
  /// </summary>
  public class PxgfChunk_SFIQ : PxgfChunk{
    /// <summary>
    /// Sample bytes are 8 per pair (two floats), and _NewSamples adds the 8-byte timestamp in
    /// front: 3 pairs give a 32-byte payload.
    /// </summary>
    public unsafe PxgfChunk_SFIQ(DateTime aTimestamp, TComplexf[] aSamples) : base(_NewSamples(PxgfChunkType.SensorFloatIQ, aTimestamp, aSamples.Length * 8)){
      Single* lDest = (Single*)_Samples;
      for (Int32 i = 0; i < aSamples.Length; ++i) {
        lDest[2 * i]     = aSamples[i].I;
        lDest[2 * i + 1] = aSamples[i].Q;
      }
    }

    internal unsafe PxgfChunk_SFIQ(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public DateTime Timestamp { get { return _Timestamp(); } }

    /// <summary>
    /// Reverses the constructor's size: a 32-byte payload leaves 24 sample bytes, so 3 pairs.
    /// </summary>
    public Int32 SampleCount { get { return _SampleBytes / 8; } }

    public unsafe TComplexf this[Int32 aIndex] {
      get {
        // Indexes outside 0 to SampleCount - 1 throw ArgumentOutOfRangeException before any
        // payload is read.
        _CheckIndex(aIndex, SampleCount);
        Single* lSamples = (Single*)_Samples;
        return new TComplexf() { I = lSamples[2 * aIndex], Q = lSamples[2 * aIndex + 1] };
      }
    }

    public IEnumerable<Single> ISamples { get { return _Part(0); } }

    public IEnumerable<Single> QSamples { get { return _Part(1); } }

    /// <summary>
    /// Copies every second float, starting at aOffset (0 for I, 1 for Q), into a new array, so the
    /// result stays valid after the chunk is freed.
    /// </summary>
    private unsafe Single[] _Part(Int32 aOffset){
      Single[] lPart = new Single[SampleCount];
      Single* lSamples = (Single*)_Samples;
      for (Int32 i = 0; i < lPart.Length; ++i) {
        lPart[i] = lSamples[2 * i + aOffset];
      }
      GC.KeepAlive(this);
      return lPart;
    }
  }

  /// <summary>
  /// IQ samples as two 16-bit integers. The constructor copies the samples.
  /// </summary>
  public class PxgfChunk_SSIQ : PxgfChunk{
    /// <summary>
    /// Each pair takes 4 bytes, two 16-bit integers, interleaved as in the float IQ chunk.
    /// </summary>
    public unsafe PxgfChunk_SSIQ(DateTime aTimestamp, TComplexI16[] aSamples) : base(_NewSamples(PxgfChunkType.SensorShortIQ, aTimestamp, aSamples.Length * 4)){
      Int16* lDest = (Int16*)_Samples;
      for (Int32 i = 0; i < aSamples.Length; ++i) {
        lDest[2 * i]     = aSamples[i].I;
        lDest[2 * i + 1] = aSamples[i].Q;
      }
    }

    internal unsafe PxgfChunk_SSIQ(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public DateTime Timestamp { get { return _Timestamp(); } }

    public Int32 SampleCount { get { return _SampleBytes / 4; } }

    public unsafe TComplexI16 this[Int32 aIndex] {
      get {
        _CheckIndex(aIndex, SampleCount);
        Int16* lSamples = (Int16*)_Samples;
        return new TComplexI16() { I = lSamples[2 * aIndex], Q = lSamples[2 * aIndex + 1] };
      }
    }

    public IEnumerable<Int16> ISamples { get { return _Part(0); } }

    public IEnumerable<Int16> QSamples { get { return _Part(1); } }

    private unsafe Int16[] _Part(Int32 aOffset){
      Int16[] lPart = new Int16[SampleCount];
      Int16* lSamples = (Int16*)_Samples;
      for (Int32 i = 0; i < lPart.Length; ++i) {
        lPart[i] = lSamples[2 * i + aOffset];
      }
      GC.KeepAlive(this);
      return lPart;
    }
  }

  /// <summary>
  /// Real samples as 32-bit floats. The constructor copies the samples.
  /// </summary>
  public class PxgfChunk_SFR : PxgfChunk{
    public unsafe PxgfChunk_SFR(DateTime aTimestamp, Single[] aSamples) : base(_NewSamples(PxgfChunkType.SensorFloatReal, aTimestamp, aSamples.Length * 4)){
      // The span covers aSamples.Length floats, exactly the 4 bytes per sample reserved by the
      // base call.
      new ReadOnlySpan<Single>(aSamples).CopyTo(new Span<Single>(_Samples, aSamples.Length));
    }

    internal unsafe PxgfChunk_SFR(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public DateTime Timestamp { get { return _Timestamp(); } }

    public Int32 SampleCount { get { return _SampleBytes / 4; } }

    public unsafe Single this[Int32 aIndex] {
      get {
        _CheckIndex(aIndex, SampleCount);
        return ((Single*)_Samples)[aIndex];
      }
    }

    public unsafe IEnumerable<Single> RSamples {
      get {
        Single[] lSamples = new Span<Single>(_Samples, SampleCount).ToArray();
        // The chunk must outlive the copy, or its finalizer could free the samples meanwhile.
        GC.KeepAlive(this);
        return lSamples;
      }
    }
  }

  /// <summary>
  /// Real samples as 16-bit integers. The constructor copies the samples.
  /// </summary>
  public class PxgfChunk_SSR : PxgfChunk{
    /// <summary>
    /// Two bytes per sample: 5 samples give 10 sample bytes and an 18-byte payload with the
    /// timestamp.
    /// </summary>
    public unsafe PxgfChunk_SSR(DateTime aTimestamp, Int16[] aSamples) : base(_NewSamples(PxgfChunkType.SensorShortReal, aTimestamp, aSamples.Length * 2)){
      new ReadOnlySpan<Int16>(aSamples).CopyTo(new Span<Int16>(_Samples, aSamples.Length));
    }

    internal unsafe PxgfChunk_SSR(libpxgf.PxgfChunk* aImp) : base(aImp){
    }

    public DateTime Timestamp { get { return _Timestamp(); } }

    /// <summary>
    /// Halves the sample bytes; an odd count cannot arise, because Layout rejects a read SSR
    /// payload whose sample bytes are not a multiple of 2.
    /// </summary>
    public Int32 SampleCount { get { return _SampleBytes / 2; } }

    public unsafe Int16 this[Int32 aIndex] {
      get {
        _CheckIndex(aIndex, SampleCount);
        return ((Int16*)_Samples)[aIndex];
      }
    }

    public unsafe IEnumerable<Int16> RSamples {
      get {
        Int16[] lSamples = new Span<Int16>(_Samples, SampleCount).ToArray();
        // The chunk must outlive the copy, or its finalizer could free the samples meanwhile.
        GC.KeepAlive(this);
        return lSamples;
      }
    }
  }
}
