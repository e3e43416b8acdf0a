// Stand-in for AForge.NET's AForge.Math.FourierTransform: the in-place radix-2 FFT that the
// project's Analysis calls, forward only, with the forward result divided by the length.
using System;

namespace AForge.Math
{
    public static class FourierTransform
    {
        public enum Direction
        {
            Forward = 1,
        }

        /// <summary>
        /// Replaces data (length a power of two from 2 to 16384) with its discrete Fourier
        /// transform X_k = (1/n)·Σ x_j·e^(−2πi·jk/n).
        /// </summary>
        public static void FFT(Complex[] data, Direction direction)
        {
            int n = data.Length;
            if (n < 2 || n > 16384 || (n & (n - 1)) != 0)
                throw new ArgumentException("The data length must be a power of two from 2 to 16384.");

            // Bit-reversed order, then butterflies of growing size.
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j |= bit;
                if (i < j)
                    (data[i], data[j]) = (data[j], data[i]);
            }
            for (int size = 2; size <= n; size <<= 1)
            {
                double step = -2 * System.Math.PI / size;
                for (int start = 0; start < n; start += size)
                {
                    for (int k = 0; k < size / 2; k++)
                    {
                        double wr = System.Math.Cos(step * k), wi = System.Math.Sin(step * k);
                        Complex even = data[start + k], odd = data[start + k + size / 2];
                        double tr = odd.Re * wr - odd.Im * wi, ti = odd.Re * wi + odd.Im * wr;
                        data[start + k] = new Complex(even.Re + tr, even.Im + ti);
                        data[start + k + size / 2] = new Complex(even.Re - tr, even.Im - ti);
                    }
                }
            }
            for (int i = 0; i < n; i++)
                data[i] = new Complex(data[i].Re / n, data[i].Im / n);
        }
    }
}
