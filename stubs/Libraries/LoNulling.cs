// Stand-in for the downconverter's LO-nulling calibration library (LoNullingCal, the receiver
// module it drives, its Complex type) and the instrument helper it measures with
// (InstrumentOperate): a search over the board's I/Q nulling DAC codes for the least LO leakage
// seen on the analyzer, starting from the codes and step sizes in LONullingData.dat (else from
// mid-scale, halving the step).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib;
using Agilent.NPIM943X.Downconverter;
using StandIn;

namespace Agilent.NPIM943X.DCLOnullingNewCalibration.Core.DspLib
{
    /// <summary>A complex number: the nulling DAC codes as re (I) and im (Q).</summary>
    public class Complex
    {
        public Complex(double re, double im) { this.re = re; this.im = im; }
        public double re { get; private set; }
        public double im { get; private set; }
    }
}

namespace Agilent.Instrument
{
    /// <summary>Measures the peak level at a frequency with the analyzer it is given.</summary>
    public class InstrumentOperate
    {
        public IMXASpectrumAnalyzer mPXA { get; set; }

        /// <summary>The marker peak level (dBm), centred on the frequency (Hz) when it is above 0.</summary>
        internal double MeasurePeak(double frequencyHz)
        {
            if (mPXA == null) throw new InvalidOperationException("No analyzer is given for the measurement");
            if (frequencyHz > 0) mPXA.Frequency.CenterFrequencyMHz = frequencyHz / 1e6;
            mPXA.Sweep.RestartSweep();
            mPXA.Marker.SetMarkerToPeak(MxaSaMarkers.Marker1);
            return Bench.ParseDouble(mPXA.MeasurementAcquisition.ReadMarkerPeakAmplitude(MxaSaMarkers.Marker1), "marker level");
        }
    }
}

namespace Agilent.NewCalibration.Receiver
{
    using Agilent.Instrument;

    /// <summary>The receiver (downconverter) board as the calibration drives it: its I/Q nulling DACs.</summary>
    public class ReceiverModule
    {
        readonly Register_Analyzer mBoard;

        public ReceiverModule(Register_Analyzer board)
        {
            if (board == null) throw new ArgumentNullException("board");
            mBoard = board;
        }

        internal void SetNullingDacs(int i, int q) { mBoard.LoNullingDac_Write(i, q); }
    }

    /// <summary>LO-nulling alignment: finds the I/Q DAC codes that leave the least LO leakage.</summary>
    public class LoNullingCal
    {
        /// <summary>Start codes and search steps of one band (one row of the data file).</summary>
        class BandData { public int I, Q, Step, Steps; }

        readonly Dictionary<int, BandData> mBands = new Dictionary<int, BandData>();

        /// <summary>Reads the data file: a header row, then "Band,IDac,QDac,Step,Steps" per band.</summary>
        public void ReadDataFromFile(string path)
        {
            string[] lines = File.ReadAllLines(path);
            mBands.Clear();
            for (int n = 1; n < lines.Length; n++)
            {
                if (lines[n].Trim().Length == 0) continue;
                string[] c = lines[n].Split(',');
                if (c.Length < 5) throw new FormatException(Path.GetFileName(path) + " line " + (n + 1) + ": expected Band,IDac,QDac,Step,Steps");
                Func<int, int> cell = k => int.Parse(c[k].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                mBands[cell(0)] = new BandData { I = cell(1), Q = cell(2), Step = cell(3), Steps = cell(4) };
            }
        }

        /// <summary>
        /// Aligns one band at one LO leakage frequency (Hz; 0 keeps the analyzer where it is): the I
        /// code, then the Q code, each stepped around the best so far. Gives the codes found (re = I,
        /// im = Q) and the least leakage measured in fAmpmax[0].
        /// </summary>
        public Complex SigleFrquencyAlignment(ReceiverModule receiverModule, InstrumentOperate pXAoperate, int iOption, double freq, ref double[] fAmpmax)
        {
            BandData band;
            // With no data file read, the search starts at mid-scale of the 16-bit DACs and halves
            // its step from a quarter of the range down to one code.
            bool halving = mBands.Count == 0;
            if (halving) band = new BandData { I = 32768, Q = 32768, Step = 16384, Steps = 1 };
            else if (!mBands.TryGetValue(iOption, out band)) throw new ArgumentException("LO-nulling data has no band " + iOption);
            int[] best = { band.I, band.Q };
            receiverModule.SetNullingDacs(best[0], best[1]);
            double least = pXAoperate.MeasurePeak(freq);
            for (int axis = 0; axis < 2; axis++)
                for (int step = band.Step; step >= 1; step = halving ? step / 2 : 0)
                {
                    int centre = best[axis];
                    for (int k = -band.Steps; k <= band.Steps; k++)
                    {
                        if (k == 0) continue;
                        int[] codes = (int[])best.Clone();
                        codes[axis] = centre + k * step;
                        receiverModule.SetNullingDacs(codes[0], codes[1]);
                        double level = pXAoperate.MeasurePeak(freq);
                        if (level < least) { least = level; best = codes; }
                    }
                }
            receiverModule.SetNullingDacs(best[0], best[1]);
            if (fAmpmax == null || fAmpmax.Length == 0) fAmpmax = new double[1];
            fAmpmax[0] = least;
            return new Complex(best[0], best[1]);
        }
    }
}
