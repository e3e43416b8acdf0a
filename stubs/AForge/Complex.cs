// Stand-in for AForge.NET's AForge.Math.Complex: a complex number with the members the project's
// Analysis uses (a constructor and Magnitude), plus its two parts for the FFT.
namespace AForge.Math
{
    /// <summary>A complex number Re + i·Im.</summary>
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        /// <summary>The modulus |Re + i·Im|.</summary>
        public double Magnitude => System.Math.Sqrt(Re * Re + Im * Im);
    }
}
