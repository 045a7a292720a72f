// Stand-in for the module library's DSP routines: the FFT is handed on to MathNet.Numerics.
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace Agilent.ModularInstruments.Core.DspLib
{
    public static class Dsp
    {
        /// <summary>
        /// In-place FFT of n complex points stored as interleaved re, im; direction 1 is the
        /// forward transform (exp(-i), unscaled), any other the inverse (scaled by 1/n).
        /// </summary>
        public static void fft(double[] data, int n, int direction)
        {
            var points = new Complex[n];
            for (int i = 0; i < n; i++) points[i] = new Complex(data[2 * i], data[2 * i + 1]);
            if (direction == 1) Fourier.Forward(points, FourierOptions.Matlab);
            else Fourier.Inverse(points, FourierOptions.Matlab);
            for (int i = 0; i < n; i++)
            {
                data[2 * i] = points[i].Real;
                data[2 * i + 1] = points[i].Imaginary;
            }
        }
    }
}
