using System;
using System.Linq;

namespace rendalin.taltatro.common
{
    public enum ArrayResizeInterpolation
    {
        Linear
    }
    /// <summary>
    /// ArrayResizerInterpolator provides extenders for several array types, namely all base types integral or floating point types.
    /// The class allows to resize arrays using some linear interpolation mechanisms
    /// </summary>
    public static class ArrayResizeInterpolator
    {
        #region resizeInterpolate
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static double[] ResizeInterpolateDouble(double[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            // Validation runs before any use of aInput, so a null array throws
            // ArgumentNullException rather than failing on the Length access below.
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            // A same-length request still returns a fresh copy rather than aInput itself, so the
            // caller may change the result without touching the source.
            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            // A single output point would make the divisor (lRet.Length - 1) below zero, so the
            // first input sample is returned directly.
            if (aNewLength == 1)
            {
                return new double[] { aInput[0] };
            }

            // From here on aNewLength is at least 2, so the normalized position runs over the
            // whole closed range 0..1 with both end points included.
            double[] lRet = new double[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                // Output point i maps onto the input index range 0..Length-1. Example: input
                // length 5 and output length 3 give positions 0, 2 and 4, so both end samples are
                // kept exactly.
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                // The cast truncates toward zero, which is the floor here because the position is
                // never negative. Min keeps rounding error from pushing the last point past the
                // final input index.
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                // On the last output point lInputIdx equals the last input index and there is no
                // right neighbour, so that sample is copied instead of interpolated.
                if (lNeighbourIdx < aInput.Length) 
                {
                    // The integer indices serve as the x coordinates of the two samples, so
                    // lFactoredPos always lies between them as _LinearInterpolation requires.
                    lRet[i] = _LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    // An input of length 1 always takes this branch, so every output element
                    // repeats the single sample.
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static float[] ResizeInterpolateSingle(float[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new float[] { aInput[0] };
            }

            float[] lRet = new float[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // The interpolation runs in double and is narrowed back to float afterwards.
                    lRet[i] = (float)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int64[] ResizeInterpolateI64(Int64[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new Int64[] { aInput[0] };
            }

            Int64[] lRet = new Int64[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // Int64 values are converted to double for interpolation, so magnitudes above
                    // 2^53 can lose low bits before the cast back.
                    lRet[i] = (Int64)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int32[] ResizeInterpolateI32(Int32[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new Int32[] { aInput[0] };
            }

            Int32[] lRet = new Int32[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // The cast back truncates toward zero instead of rounding. Example: neighbours
                    // 1 and 2 at position 0.5 give 1.5, which is stored as 1.
                    lRet[i] = (Int32)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int16[] ResizeInterpolateI16(Int16[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new Int16[] { aInput[0] };
            }

            Int16[] lRet = new Int16[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // The interpolated value always lies between its two Int16 neighbours, so the
                    // cast back cannot overflow, though the fraction is truncated.
                    lRet[i] = (Int16)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static SByte[] ResizeInterpolateI8(SByte[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new SByte[] { aInput[0] };
            }

            SByte[] lRet = new SByte[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // Negative fractions also truncate toward zero. Example: -1.5 is stored as -1.
                    lRet[i] = (SByte)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt64[] ResizeInterpolateUI64(UInt64[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new UInt64[] { aInput[0] };
            }

            UInt64[] lRet = new UInt64[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // UInt64 values are interpolated in double, so values above 2^53 are not exact
                    // after the cast back.
                    lRet[i] = (UInt64)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt32[] ResizeInterpolateUI32(UInt32[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new UInt32[] { aInput[0] };
            }

            UInt32[] lRet = new UInt32[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    lRet[i] = (UInt32)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt16[] ResizeInterpolateUI16(UInt16[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new UInt16[] { aInput[0] };
            }

            UInt16[] lRet = new UInt16[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    lRet[i] = (UInt16)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        /// <summary>
        /// Resizes an array of any valid type using the specified interpolation
        /// </summary>
        /// <param name="aInput">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Byte[] ResizeInterpolateUI8(Byte[] aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            _ValidateArguments(aInput, aNewLength, aInterpolation);

            if (aInput.Length == aNewLength) // nothing to do
            {
                return aInput.ToArray();
            }
            if (aNewLength == 1)
            {
                return new Byte[] { aInput[0] };
            }

            Byte[] lRet = new Byte[aNewLength];

            for (int i = 0; i < lRet.Length; i++)
            {
                // position of lRet[i] in normalized input space
                double              lNormPos        = (double)i / (double)(lRet.Length - 1);
                double              lFactoredPos    = (aInput.Length - 1) * lNormPos;
                int                 lInputIdx       = (int)Math.Min(lFactoredPos, aInput.Length - 1);
                int                 lNeighbourIdx   = lInputIdx + 1;

                if (lNeighbourIdx < aInput.Length) 
                {
                    // Interpolation always stays inside the two byte neighbours, so the result
                    // fits in 0..255 and only the fraction is truncated.
                    lRet[i] = (Byte)_LinearInterpolation(lInputIdx, lNeighbourIdx, aInput[lInputIdx], aInput[lNeighbourIdx], lFactoredPos);
                }
                else
                {
                    lRet[i] = aInput[lInputIdx];
                }
            }

            return lRet;
        }
        #endregion
        #region extenders

        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static double[] ResizeInterpolate(this double[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            // Extension overloads let callers write data.ResizeInterpolate(n,
            // ArrayResizeInterpolation.Linear) for each supported element type.
            return ResizeInterpolateDouble(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static float[] ResizeInterpolate(this float[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateSingle(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int64[] ResizeInterpolate(this Int64[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateI64(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int32[] ResizeInterpolate(this Int32[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateI32(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Int16[] ResizeInterpolate(this Int16[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateI16(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static SByte[] ResizeInterpolate(this SByte[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateI8(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt64[] ResizeInterpolate(this UInt64[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateUI64(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt32[] ResizeInterpolate(this UInt32[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateUI32(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static UInt16[] ResizeInterpolate(this UInt16[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateUI16(aArray, aNewLength, aInterpolation);
        }
        /// <summary>
        /// Resizes an array of any valid type using the linear interpolation
        /// </summary>
        /// <param name="aArray">The array to be resized</param>
        /// <param name="aNewLength">The new length of the array</param>
        /// <param name="aInterpolation">The interpolation type, for now only linear interpolation is available</param>
        /// <returns>The resized array</returns>
        public static Byte[] ResizeInterpolate(this Byte[] aArray, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            return ResizeInterpolateUI8(aArray, aNewLength, aInterpolation);
        }

        #endregion
        #region privmeth
        /// <summary>
        /// Validates the arguments given to the resize function in a common way
        /// </summary>
        private static void _ValidateArguments(Array aInput, int aNewLength, ArrayResizeInterpolation aInterpolation)
        {
            // The interpolation value is checked first, so an unknown enum value throws even if
            // aInput is null as well.
            switch (aInterpolation)
            {
                case ArrayResizeInterpolation.Linear:
                {
                    break;
                }
                default:
                {
                    throw new ArgumentException("Not a valid Interpolation value provided");
                }
            }

            if (aInput == null)
            {
                throw new ArgumentNullException("aInput");
            }

            // aNewLength must be at least 1. The upper bound is left to the array allocation in
            // the caller.
            if (aNewLength < 1)
            {
                throw new ArgumentException("The given factor is not valid");
            }
        }
        /// <summary>
        /// Linear double interpolation implementation
        /// </summary>
        private static double _LinearInterpolation(double                   aX0, 
                                                   double                   aX1, 
                                                   double                   aY0, 
                                                   double                   aY1, 
                                                   double                   aX)
        {
            // Equal x values would mean dividing by zero. The resize callers always pass
            // neighbouring indices, so this cannot happen from inside this class.
            if (aX1 == aX0)
            {
                throw new ArgumentException("The given aX0 and aX1 parameters define an invalid input range.");
            }
            // Only interpolation is supported, not extrapolation, so aX must lie within [aX0,
            // aX1].
            if (aX < aX0 || aX > aX1)
            {
                throw new ArgumentException("The given aX parameters is invalid, it lays outside the valid range");
            }

            // Example: x0=2, x1=3, y0=10, y1=20 and x=2.25 give 10 + 10 * 0.25 = 12.5.
            return aY0 + (aY1 - aY0) * ((aX - aX0) / (aX1 - aX0));
        }


        #endregion
    }
}
