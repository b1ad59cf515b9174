using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// A complex value laid out as the native signal code keeps it: the real part, then the
    /// imaginary part. Shared by the FFT and the sample rate converter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct complex<T> where T : unmanaged
    {
        public T real;
        public T imag;

        public complex(T aReal, T aImag)
        {
            real = aReal;
            imag = aImag;
        }
    }
}
