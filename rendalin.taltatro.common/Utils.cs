using System;
using System.Collections.Generic;

namespace rendalin.taltatro.common
{
    /// <summary>
    /// Generic complex structure record containing double precision floating point number for I and Q
    /// </summary>
    public struct TComplex
    {
        public double I { get; set; }
        public double Q { get; set; }

        /// <summary>
        /// Returns the squared length of the complex vector (|i| ^ 2 + |q| ^ 2)
        /// </summary>
        public double LengthSquared
        {
            get
            {
                // The square root is skipped here, so this is cheaper than Length when only
                // comparing magnitudes.
                return (I * I) + (Q * Q);
            }
        }
        /// <summary>
        /// Returns the absolute length of the complex vector (|i| * |i| + |q| * |q|)^0.5
        /// </summary>
        public double Length
        {
            get
            {
                return Math.Sqrt(LengthSquared);
            }
        }
        #region operators
        public static TComplex operator+(TComplex aLhs, TComplex aRhs)
        {
            return new TComplex() { I = aLhs.I + aRhs.I, Q = aLhs.Q + aRhs.Q };
        }
        public static TComplex operator-(TComplex aLhs, TComplex aRhs)
        {
            return new TComplex() { I = aLhs.I - aRhs.I, Q = aLhs.Q - aRhs.Q };
        }
        public static TComplex operator*(TComplex aLhs, TComplex aRhs)
        {
            // Complex product using (a+bi)(c+di) = (ac-bd) + (ad+bc)i. Example: [1,2]*[3,4] =
            // [-5,10].
            return new TComplex() { I = (aLhs.I * aRhs.I) - (aLhs.Q * aRhs.Q), 
                                    Q = (aLhs.I * aRhs.Q) + (aLhs.Q * aRhs.I) }; 
        }
        public static TComplex operator/(TComplex aLhs, TComplex aRhs)
        {
            // valid coordinates must not be zero
            double lLenSquared = aRhs.LengthSquared;
            // A zero divisor is replaced by the smallest positive double. The division then gives
            // very large values or infinity instead of NaN, and 0/0 gives [0, 0].
            if (lLenSquared <= 0d)
            {
                lLenSquared = double.Epsilon;
            }

            // Multiplies by the conjugate of the divisor and divides by its squared length.
            // Example: [1,0]/[0,1] = [0,-1].
            double lNewI = ((aLhs.I * aRhs.I) + (aLhs.Q * aRhs.Q)) / lLenSquared;
            double lNewQ = ((aLhs.Q * aRhs.I) - (aLhs.I * aRhs.Q)) / lLenSquared;

            return new TComplex() { I = lNewI, Q = lNewQ };
        }

        /// <summary>
        /// Multiplies a complex number scalar with a given double precision floating point number
        /// </summary>
        /// <param name="aLhs">The factor value</param>
        /// <param name="aRhs">The complex number</param>
        /// <returns>The factored complex number</returns>
        public static TComplex operator*(double aLhs, TComplex aRhs)
        {
            return new TComplex() { I = aRhs.I * aLhs, Q = aRhs.Q * aLhs };
        }

        /// <summary>
        /// Multiplies a complex number scalar with a given double precision floating point number
        /// </summary>
        /// <param name="aLhs">The complex number</param>
        /// <param name="aRhs">The factor value</param>
        /// <returns>The factored complex number</returns>
        public static TComplex operator*(TComplex aLhs, double aRhs)
        {
            return new TComplex() { I = aLhs.I * aRhs, Q = aLhs.Q * aRhs };
        }

        /// <summary>
        /// Divides a complex number scalar with a given double precision floating point number
        /// </summary>
        /// <param name="aLhs">The complex number</param>
        /// <param name="aRhs">The divisor</param>
        /// <returns>The divided complex number</returns>
        public static TComplex operator/(TComplex aLhs, double aRhs)
        {
            // Unlike the complex division above, a zero scalar divisor is not guarded, so the
            // usual IEEE rules give infinity or NaN.
            return new TComplex() { I = aLhs.I / aRhs, Q = aLhs.Q / aRhs  };
        }
        #endregion // operators

        #region overrides

        /// <summary>
        /// Returns a string representation of the complex number
        /// "[I, Q]
        /// </summary>
        /// <returns>The complex number as an (double, double) tuple</returns>
        public override string ToString()
        {
            return String.Format("[{0}, {1}]", I, Q);
        }
        #endregion // overrides
        #region conversion
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexf(TComplex aRhs)
        {
            return new TComplexf() { I = (float)aRhs.I, Q = (float)aRhs.Q };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI16(TComplex aRhs)
        {
            return new TComplexI16() { I = (short)(aRhs.I * Int16.MaxValue), Q = (short)(aRhs.Q * Int16.MaxValue) };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI32(TComplex aRhs)
        {
            // Values outside [-1, 1] do not fit after scaling and the cast result is not clamped,
            // so callers should normalize first.
            return new TComplexI32() { I = (int)(aRhs.I * Int32.MaxValue), Q = (int)(aRhs.Q * Int32.MaxValue) };
        }
        #endregion
    }

    /// <summary>
    /// Generic complex structure record containing 32bit floating point number for I and Q
    /// </summary>
    public struct TComplexf
    {
        public float I { get; set; }
        public float Q { get; set; }

        /// <summary>
        /// Returns the squared length of the complex vector (|i| ^ 2 + |q| ^ 2)
        /// </summary>
        public float LengthSquared
        {
            get
            {
                // The computation is done in float, so large components can overflow to infinity
                // before the square root is taken.
                return (I * I) + (Q * Q);
            }
        }
        /// <summary>
        /// Returns the absolute length of the complex vector (|i| * |i| + |q| * |q|)^0.5
        /// </summary>
        public float Length
        {
            get
            {
                return (float)Math.Sqrt(LengthSquared);
            }
        }
        #region operators
        public static TComplexf operator+(TComplexf aLhs, TComplexf aRhs)
        {
            return new TComplexf() { I = aLhs.I + aRhs.I, Q = aLhs.Q + aRhs.Q };
        }
        public static TComplexf operator-(TComplexf aLhs, TComplexf aRhs)
        {
            return new TComplexf() { I = aLhs.I - aRhs.I, Q = aLhs.Q - aRhs.Q };
        }
        public static TComplexf operator*(TComplexf aLhs, TComplexf aRhs)
        {
            return new TComplexf() { I = (aLhs.I * aRhs.I) - (aLhs.Q * aRhs.Q), 
                                    Q = (aLhs.I * aRhs.Q) + (aLhs.Q * aRhs.I) }; 
        }
        public static TComplexf operator/(TComplexf aLhs, TComplexf aRhs)
        {
            // valid coordinates must not be zero
            float lLenSquared = aRhs.LengthSquared;
            if (lLenSquared <= 0f)
            {
                // A zero float divisor is replaced by the smallest positive float, which matches
                // the double version.
                lLenSquared = float.Epsilon;
            }

            float lNewI = ((aLhs.I * aRhs.I) + (aLhs.Q * aRhs.Q)) / lLenSquared;
            float lNewQ = ((aLhs.Q * aRhs.I) - (aLhs.I * aRhs.Q)) / lLenSquared;

            return new TComplexf() { I = lNewI, Q = lNewQ };
        }

        /// <summary>
        /// Multiplies a complex number scalar with a given floating point number
        /// </summary>
        /// <param name="aLhs">The factor value</param>
        /// <param name="aRhs">The complex number</param>
        /// <returns>The factored complex number</returns>
        public static TComplexf operator*(float aLhs, TComplexf aRhs)
        {
            return new TComplexf() { I = aRhs.I * aLhs, Q = aRhs.Q * aLhs };
        }

        /// <summary>
        /// Multiplies a complex number scalar with a given floating point number
        /// </summary>
        /// <param name="aLhs">The complex number</param>
        /// <param name="aRhs">The factor value</param>
        /// <returns>The factored complex number</returns>
        public static TComplexf operator*(TComplexf aLhs, float aRhs)
        {
            return new TComplexf() { I = aLhs.I * aRhs, Q = aLhs.Q * aRhs };
        }

        /// <summary>
        /// Divides a complex number scalar with a given floating point number
        /// </summary>
        /// <param name="aLhs">The complex number</param>
        /// <param name="aRhs">The divisor</param>
        /// <returns>The divided complex number</returns>
        public static TComplexf operator/(TComplexf aLhs, float aRhs)
        {
            return new TComplexf() { I = aLhs.I / aRhs, Q = aLhs.Q / aRhs };
        }
        #endregion // operators

        #region overrides

        /// <summary>
        /// Returns a string representation of the complex number
        /// "[I, Q]
        /// </summary>
        /// <returns>The complex number as an (float, float) tuple</returns>
        public override string ToString()
        {
            return String.Format("[{0}, {1}]", I, Q);
        }
        #endregion // overrides

        #region conversion
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplex(TComplexf aRhs)
        {
            return new TComplex() { I = aRhs.I, Q = aRhs.Q };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI16(TComplexf aRhs)
        {
            // Scaling is done in double, so the float-to-short result matches the double
            // conversion for the same value.
            return new TComplexI16() { I = (short)(aRhs.I * (double)Int16.MaxValue), Q = (short)(aRhs.Q * (double)Int16.MaxValue) };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI32(TComplexf aRhs)
        {
            return new TComplexI32() { I = (int)(aRhs.I * (double)Int32.MaxValue), Q = (int)(aRhs.Q * (double)Int32.MaxValue) };
        }
        #endregion
    }

    /// <summary>
    /// Generic complex structure record containing two 16bit integer values
    /// </summary>
    public struct TComplexI16
    {
        public Int16 I { get; set; }
        public Int16 Q { get; set; }


        #region overrides

        /// <summary>
        /// Returns a string representation of the complex number
        /// "[I, Q]
        /// </summary>
        /// <returns>The complex number as an (Int16, Int16) tuple</returns>
        public override string ToString()
        {
            return String.Format("[{0}, {1}]", I, Q);
        }
        #endregion // overrides
        #region conversion
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplex(TComplexI16 aRhs)
        {
            // Dividing by MaxValue maps Int16 onto roughly [-1, 1]. MinValue (-32768) becomes
            // about -1.00003, just outside that range.
            return new TComplex() { I = (double)aRhs.I / (double)Int16.MaxValue, Q = (double)aRhs.Q / (double)Int16.MaxValue };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexf(TComplexI16 aRhs)
        {
            return new TComplexf() { I = (float)aRhs.I / (float)Int16.MaxValue, Q = (float)aRhs.Q / (float)Int16.MaxValue };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI32(TComplexI16 aRhs)
        {
            // The shift moves the 16-bit value into the top half of the 32-bit value, so full
            // scale is kept. Example: 1 becomes 65536.
            return new TComplexI32() { I = (int)aRhs.I << 16, Q = (int)aRhs.Q << 16 };
        }
        #endregion
    }
    /// <summary>
    /// Generic complex structure record containing two 32bit integer values
    /// </summary>
    public struct TComplexI32
    {
        public Int32 I { get; set; }
        public Int32 Q { get; set; }

        #region overrides

        /// <summary>
        /// Returns a string representation of the complex number
        /// "[I, Q]
        /// </summary>
        /// <returns>The complex number as an (Int32, Int32) tuple</returns>
        public override string ToString()
        {
            return String.Format("[{0}, {1}]", I, Q);
        }
        #endregion // overrides

        #region conversion
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplex(TComplexI32 aRhs)
        {
            return new TComplex() { I = (double)aRhs.I / (double)Int32.MaxValue, Q = (double)aRhs.Q / (double)Int32.MaxValue };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexf(TComplexI32 aRhs)
        {
            return new TComplexf() { I = (float)aRhs.I / (float)Int32.MaxValue, Q = (float)aRhs.Q / (float)Int32.MaxValue };
        }
        /// <summary>
        /// Explicitely converts the given right hand side argument into the left hand side complex structure
        /// </summary>
        /// <param name="aRhs"></param>
        /// <returns></returns>
        public static explicit operator TComplexI16(TComplexI32 aRhs)
        {
            // The arithmetic shift keeps the sign and drops the low 16 bits. It is the inverse of
            // the I16-to-I32 shift for values produced by that conversion.
            return new TComplexI16() { I = (short)(aRhs.I >> 16), Q = (short)(aRhs.Q >> 16) };
        }
        #endregion
    }
    /// <summary>
    /// Interface of a generic IProgress class. It is basically a copy of the ms framework provided progress
    /// mechanisms and its public accessible members
    /// </summary>
    /// <typeparam name="T">The type representing the progress</typeparam>
    public interface IProgress<in T>
    {
        void Report(T aValue);
    }
    /// <summary>
    /// A generic implementation for an IProgress class. It is basically a copy of the ms framework provided 
    /// progress mechanism.
    /// </summary>
    /// <typeparam name="T">The type representing the progress</typeparam>
    public class Progress<T> : IProgress<T>
    {
        /// <summary>
        /// Event subscribers and the constructor handler are stored separately. Report calls both,
        /// the event first.
        /// </summary>
        private System.Action<System.Object, T>     m_tProgressChanged;
        private System.Action<T>                    m_tHandler;

        /// <summary>
        /// Custom add/remove event implementation with lock-free thread safe subscription.
        /// </summary>
        public event System.Action<System.Object, T> ProgressChanged
        {
            add
            {
                // Delegates cannot be changed in place, so a new combined delegate is swapped in
                // with CompareExchange. The loop retries when another thread changed the field in
                // between.
                System.Action<System.Object, T> lCurrent = m_tProgressChanged;
                System.Action<System.Object, T> lExpected;
                do
                {
                    lExpected = lCurrent;
                    System.Action<System.Object, T> lCombined = (System.Action<System.Object, T>)Delegate.Combine(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref m_tProgressChanged, lCombined, lExpected);
                } while (!ReferenceEquals(lCurrent, lExpected));
            }
            remove
            {
                // Same compare-and-swap retry as add, so a concurrent add or remove is never lost.
                System.Action<System.Object, T> lCurrent = m_tProgressChanged;
                System.Action<System.Object, T> lExpected;
                do
                {
                    lExpected = lCurrent;
                    System.Action<System.Object, T> lRemaining = (System.Action<System.Object, T>)Delegate.Remove(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref m_tProgressChanged, lRemaining, lExpected);
                } while (!ReferenceEquals(lCurrent, lExpected));
            }
        }
        /// <summary>
        /// Default CTOR
        /// </summary>
        public Progress()
        {
        }
        /// <summary>
        /// CTOR with dedicated handler
        /// </summary>
        /// <param name="aHandler">The functor to be called by default</param>
        public Progress(Action<T> aHandler)
        {
            m_tHandler = aHandler;
        }
        /// <summary>
        /// Notifies the interested parties of the progress
        /// </summary>
        /// <param name="aValue"></param>
        protected virtual void OnReport(T aValue)
        {
            // Make a temporary copy of the event to avoid possibility of 
            // a race condition if the last subscriber unsubscribes 
            // immediately after the null check and before the event is raised.
            
            System.Action<object, T> lHandler = m_tProgressChanged;
            if (lHandler != null)
            {
                // Handlers run on the thread that calls Report. There is no switch to a captured
                // synchronization context.
                lHandler(this, aValue);
            }

            if (m_tHandler != null)
            {
                m_tHandler(aValue);
            }
        }
        /// <summary>
        /// Reports the new value to the listeners
        /// </summary>
        /// <param name="aValue"></param>
        public void Report(T aValue)
        {
            OnReport(aValue);
        }
        
    }
}
