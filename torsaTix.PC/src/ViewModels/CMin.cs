using System;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Numeric helper of the factory tabs: the RTD coefficient from a two-point reading, and the
    /// PTSA advanced-calibration fit (slope, t1, t2 and its residual sum).
    /// </summary>
    public class CMin
    {
        public int modeSP710Serials1 = 1;
        public int modeSP710Serials2 = 2;
        public float gSlope, gT1, gT2;

        /// <summary>
        /// Linear coefficient A of R(T) = R0 (1 + A T + B T^2) through R0 at 0 °C and R1 at T1,
        /// with the quadratic coefficient B given (Tcr).
        /// </summary>
        public double resolve_Ra(double R0, double R1, double T1, double Tcr) => (R1 / R0 - 1 - Tcr * T1 * T1) / T1;

        /// <summary>
        /// The fit model of the ten four-channel points is in none of the code, so no fit is made:
        /// the call fails rather than hand back numbers that were never fitted.
        /// </summary>
        public void Ptsa(int mode, double[] Xs) => throw new NotSupportedException("PTSA fit model (mode " + mode + ") is not part of the code");

        public double Sum() => double.NaN;
    }
}
