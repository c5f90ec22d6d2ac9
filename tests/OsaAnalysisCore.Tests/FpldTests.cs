/*
 * Checks WrapFPLD on synthetic mode spectra. A symmetric comb tests peak, mode count, RMS width,
 * mean and total power; a spectrum with a shoulder tests each width algorithm; further tests cover
 * clamping of algorithm settings and failure cases. xUnit builds a new instance per test, so the
 * constructor reloads ResAcc before every test.
 */
using System;
using OSACoreWrapper;
using Xunit;

namespace OsaAnalysisCore.Tests
{
    public class FpldTests
    {
        public FpldTests()
        {
            TestTrace.LoadResAcc();
        }

        /// <summary>1540..1560 nm を 0.01 nm 間隔、-60 dBm の上に 1550 + k nm (k = -3..3) の1点モード 0.1 * 2^(-k²) mW</summary>
        private static WrapTraceData Comb()
        {
            // 2001 points from 1540 nm at 0.01 nm end at 1560 nm. Only whole-nanometre points
            // within ±3 of 1550 are modes, with 0.1, 0.05, 0.00625 and about 0.000195 mW for |k| =
            // 0..3.
            return TestTrace.Make(1540, 0.01, 2001, wl =>
            {
                double k = Math.Round(wl) - 1550;
                // The 1e-6 tolerance matches a point to a whole wavelength despite accumulated
                // floating-point steps.
                return (Math.Abs(wl - Math.Round(wl)) < 1e-6 && Math.Abs(k) <= 3) ? TestTrace.Dbm(0.1 * Math.Pow(2, -k * k)) : -60;
            });
        }

        [Fact]
        public void AnalysesACombOfModes()
        {
            using var trace = Comb();
            using var fpld = new WrapFPLD();
            fpld.SetAnalysisAlgo(2, WrapFPLD.SPEC_WIDTH_ANALYSIS);          // RMS, 20 dB, K 2.35
            fpld.SetAnalysisAlgo(2, WrapFPLD.MEAN_ANALYSIS);
            fpld.SetThresh1(20, WrapFPLD.MODE_NO_ANALYSIS);

            Assert.True(fpld.Execute(trace, 0, 2000));

            // The -10 dBm centre mode at 1550 nm is point (1550 - 1540) / 0.01 = 1000.
            Assert.Equal(1000, fpld.GetPeakWavelengthPoint());
            Assert.Equal(-10, fpld.GetPeakLevel(), 9);
            Assert.Equal(5, fpld.GetNumberOfMode());                          // -30 dBm 以上: k = -2..2
            Assert.Equal(1550, fpld.GetMeanWavelength(), 6);
            Assert.Equal(1000, fpld.GetMeanWavelengthPoint());
            // 20 dB 以内の5モード: Σp = 0.2125 mW, Σp k² = 0.15 mW nm²
            double width = 2.35 * Math.Sqrt(0.15 / 0.2125);
            Assert.Equal(width, fpld.GetSpectrumWidth(), 6);
            // The frequency and wavenumber widths convert the edges 1550 ± width/2 nm, using
            // 299792.458 for c and 1e7 for nm to cm⁻¹.
            Assert.Equal(299792.458 / (1550 - width / 2) - 299792.458 / (1550 + width / 2), fpld.GetSpectrumWidthFreq(), 6);
            Assert.Equal(1e7 / (1550 - width / 2) - 1e7 / (1550 + width / 2), fpld.GetSpectrumWidthWNum(), 5);
            // A width of about 1.97 nm puts the edges near 0.99 nm, about 99 points, either side
            // of point 1000.
            Assert.Equal(901, fpld.GetHalfWidthLeftPoint());
            Assert.Equal(1099, fpld.GetHalfWidthRightPoint());
            // 7モード 0.212890625 mW と -60 dBm の 1994 点
            Assert.Equal(10 * Math.Log10((0.212890625 + 1994e-6) * 0.01 / TestTrace.ResAcc), fpld.GetTotalPower(), 6);

            // The offset is added in dB to the total power on the next Execute.
            fpld.SetTotalPowerOffset(1.5);
            Assert.True(fpld.Execute(trace, 0, 2000));
            Assert.Equal(10 * Math.Log10((0.212890625 + 1994e-6) * 0.01 / TestTrace.ResAcc) + 1.5, fpld.GetTotalPower(), 6);
        }

        /// <summary>
        /// -60 dBm の上に 1548: 0.01, 1549: 0.04, 1550: 0.1, 1550.01: 0.08 (モードでない肩), 1551: 0.05, 1552: 0.0001 mW
        /// </summary>
        internal static WrapTraceData Modes()
        {
            // 801 points cover 1546 to 1554 nm. The 0.08 mW point at 1550.01 nm lies next to the
            // 0.1 mW peak, so it counts for point-based algorithms but not as a mode.
            return TestTrace.Make(1546, 0.01, 801, wl =>
            {
                // 1552 nm at 0.0001 mW is -40 dBm, 30 dB under the -10 dBm peak, so a 20 dB
                // threshold leaves it out.
                foreach (var (modeWl, mw) in new[] { (1548.0, 0.01), (1549.0, 0.04), (1550.0, 0.1), (1550.01, 0.08), (1551.0, 0.05), (1552.0, 0.0001) })
                {
                    if (Math.Abs(wl - modeWl) < 1e-6)
                    {
                        return TestTrace.Dbm(mw);
                    }
                }
                return -60;
            });
        }

        [Theory]
        // THRESH 3 dB: 1549.99-1550 と 1550.01-1550.02 の間で -13 dBm を直線補間
        [InlineData(0, 3, false, 0.011014208157575922, 1550.0049071040787)]
        // THRESH + Mode Fit 20 dB: -30 dBm 以上の両端のモード 1548 と 1551
        [InlineData(0, 20, true, 3, 1549.5)]
        // ENVELOPE 20/3 dB: モード折れ線で 1550-1549 と 1550-1551 の間の -13 dBm
        [InlineData(1, 20, false, 1.7504609068857917, 1550.1213479750231)]
        // RMS 20 dB, K 2.35: 肩を含む5点
        [InlineData(2, 20, false, 1.5994416516205818, 1549.9671428571426)]
        // PEAK RMS 20 dB, K 2.35: モード4本
        [InlineData(3, 20, false, 1.890983540383152, 1549.95)]
        public void EachAlgorithmGivesWidthAndMean(int algo, double thresh1, bool modeFit, double width, double mean)
        {
            using var trace = Modes();
            using var fpld = new WrapFPLD();
            // Both the width item and the mean item get the same algorithm, threshold and mode-fit
            // setting, so each case checks both results.
            foreach (int item in new[] { WrapFPLD.SPEC_WIDTH_ANALYSIS, WrapFPLD.MEAN_ANALYSIS })
            {
                fpld.SetAnalysisAlgo(algo, item);
                fpld.SetThresh1(thresh1, item);
                fpld.SetModeFit(modeFit, item);
            }

            Assert.True(fpld.Execute(trace, 0, 800));

            Assert.Equal(width, fpld.GetSpectrumWidth(), 6);
            Assert.Equal(mean, fpld.GetMeanWavelength(), 6);
        }

        [Fact]
        public void AlgorithmSwitchKeepsToItsRange()
        {
            using var fpld = new WrapFPLD();
            // 7 is above the allowed range and -1 below it; the reads expect them held at 3 and 0.
            fpld.SetAnalysisAlgo(7, WrapFPLD.SPEC_WIDTH_ANALYSIS);
            fpld.SetAnalysisAlgo(-1, WrapFPLD.MODE_NO_ANALYSIS);

            Assert.Equal(3, fpld.GetAnalysisAlgo(WrapFPLD.SPEC_WIDTH_ANALYSIS));
            Assert.Equal(0, fpld.GetAnalysisAlgo(WrapFPLD.MODE_NO_ANALYSIS));
        }

        [Fact]
        public void ExecuteFailsOutsideTheTraceOrWithoutResAcc()
        {
            using var trace = Modes();
            using var fpld = new WrapFPLD();

            // 801 is one past the last point 800, -1 is before the first point, and 500..400 is
            // reversed.
            Assert.False(fpld.Execute(trace, 0, 801));
            Assert.False(fpld.Execute(trace, -1, 800));
            Assert.False(fpld.Execute(trace, 500, 400));

            // A missing file fails to load, and Execute then fails too.
            Assert.False(OsaUtility.LoadResAcc("no-such-ResAcc.txt"));
            Assert.False(fpld.Execute(trace, 0, 800));
        }
    }
}
