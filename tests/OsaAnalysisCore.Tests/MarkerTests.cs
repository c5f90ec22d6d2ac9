/*
 * Checks that the marker's power integral sums the point powers within half the range either side
 * of the marker wavelength, scaled by step over ResAcc.
 */
using System;
using OSACoreWrapper;
using Xunit;

namespace OsaAnalysisCore.Tests
{
    public class MarkerTests
    {
        [Fact]
        public void PowerIntegralSumsThePointsWithinTheRange()
        {
            TestTrace.LoadResAcc();
            // 1540 nm から 0.02 nm 間隔、点 i のパワーは (i + 1) * 1e-5 mW
            using var trace = TestTrace.Make(1540, 0.02, 1001, wl => TestTrace.Dbm((Math.Round((wl - 1540) / 0.02) + 1) * 1e-5));
            using var marker = new WrapWDMAnalysisMarker();

            // 1550 ± 0.25 nm は点 488..512 の25点: Σ(i + 1) = 25 * 501
            double expected = 10 * Math.Log10(25 * 501 * 1e-5 * 0.02 / TestTrace.ResAcc);
            // 1550 nm is point 500, and ±0.25 nm spans ±12.5 points.
            Assert.Equal(expected, marker.CalcPowerIntegral(trace, 1550, 0.5), 9);
        }
    }
}
