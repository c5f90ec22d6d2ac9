/*
 * Checks WrapWDM on four channels over a sloped noise floor: peak points, offsets, spacing, noise
 * and SNR, the display mask, reference choice, integral power, NoiseAlgo 1 fitting edges, cubic
 * noise fitting, tilt, slope and failure cases.
 */
using System;
using OSACoreWrapper;
using Xunit;

namespace OsaAnalysisCore.Tests
{
    public class WdmTests
    {
        /// <summary>
        /// Channels are 0.8 nm apart. The highest, -8 dBm at 1549.8 nm, is the default reference.
        /// </summary>
        private static readonly double[] ChannelWl = { 1549.0, 1549.8, 1550.6, 1551.4 };
        private static readonly double[] ChannelLevel = { -10, -8, -12, -15 };

        public WdmTests()
        {
            TestTrace.LoadResAcc();
        }

        /// <summary>
        /// 1548..1552 nm を 0.01 nm 間隔、雑音 -50 + 2 (λ - 1550) dBm の上に4チャネル(1550.6 nm は 1550.61 nm まで平らな頂点)
        /// </summary>
        private static WrapTraceData Channels()
        {
            return TestTrace.Make(1548, 0.01, 401, wl =>
            {
                for (int i = 0; i < 4; i++)
                {
                    // Channel 2 has a second equal point at 1550.61 nm, yet its peak point is
                    // still expected at 1550.6 nm.
                    if (Math.Abs(wl - ChannelWl[i]) < 1e-6 || (i == 2 && Math.Abs(wl - 1550.61) < 1e-6))
                    {
                        return ChannelLevel[i];
                    }
                }
                // The floor rises by 2 dB per nm, so the default first-degree noise fit recovers
                // it exactly.
                return -50 + 2 * (wl - 1550);
            });
        }

        [Fact]
        public void AnalysesChannelsOnASlopedNoiseFloor()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();

            Assert.True(wdm.Execute(trace, 0, 400));

            Assert.Equal(4, wdm.GetNumberOfModePeak());
            for (int i = 0; i < 4; i++)
            {
                // Channel i sits at (1549 + 0.8 i - 1548) / 0.01 = 100 + 80 i.
                Assert.Equal(100 + 80 * i, wdm.GetPeakPoint(i));
                Assert.Equal(ChannelWl[i], wdm.GetWDMResult(i, WDM_RESULT_ID.WAVELENGTH), 9);
                Assert.Equal(ChannelLevel[i], wdm.GetWDMResult(i, WDM_RESULT_ID.LEVEL), 9);
                // 基準は最大の 1549.8 nm、-8 dBm
                Assert.Equal(ChannelWl[i] - 1549.8, wdm.GetWDMResult(i, WDM_RESULT_ID.OFFSET_WL), 9);
                Assert.Equal(ChannelLevel[i] + 8, wdm.GetWDMResult(i, WDM_RESULT_ID.OFFSET_LVL), 9);
                // Channel 0 has no left neighbour, so its spacing and level difference are 0.
                Assert.Equal(i == 0 ? 0 : 0.8, wdm.GetWDMResult(i, WDM_RESULT_ID.SPACING), 9);
                Assert.Equal(i == 0 ? 0 : ChannelLevel[i] - ChannelLevel[i - 1], wdm.GetWDMResult(i, WDM_RESULT_ID.LVL_DIFF), 9);
                // 雑音は直線なので1次の近似で正確、NOISE は 0.1 nm / ResAcc 0.05 nm で +10 log10(2)
                double noiseLevel = -50 + 2 * (ChannelWl[i] - 1550);
                Assert.Equal(noiseLevel, wdm.GetNoiseLv(i), 9);
                Assert.Equal(noiseLevel + 10 * Math.Log10(2), wdm.GetWDMResult(i, WDM_RESULT_ID.NOISE), 9);
                Assert.Equal(ChannelLevel[i] - noiseLevel - 10 * Math.Log10(2), wdm.GetWDMResult(i, WDM_RESULT_ID.SNR), 9);
            }
        }

        [Fact]
        public void DisplayMaskLeavesOutLowerChannels()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            // With mask -11, only the -10 and -8 dBm channels remain, numbered 0 and 1.
            wdm.SetDisplayMask(-11);
            wdm.SetDisplayMaskFlag(true);

            Assert.True(wdm.Execute(trace, 0, 400));

            Assert.Equal(2, wdm.GetNumberOfModePeak());
            Assert.Equal(1549.8, wdm.GetWDMResult(1, WDM_RESULT_ID.WAVELENGTH), 9);
        }

        [Fact]
        public void ReferenceChannelIsTheChosenOneWhereItExists()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            wdm.SetRefChannelMode(1);
            // Channel 2 is 1550.6 nm at -12 dBm, so channel 0's offsets are -1.6 nm and +2 dB.
            wdm.SetRefChannel(2);
            Assert.True(wdm.Execute(trace, 0, 400));
            Assert.Equal(-1.6, wdm.GetWDMResult(0, WDM_RESULT_ID.OFFSET_WL), 9);
            Assert.Equal(2, wdm.GetWDMResult(0, WDM_RESULT_ID.OFFSET_LVL), 9);

            wdm.SetRefChannel(9);                                               // 存在しなければ最大のチャネル
            Assert.True(wdm.Execute(trace, 0, 400));
            // The fallback reference is -8 dBm, giving -10 + 8 = -2 dB.
            Assert.Equal(-2, wdm.GetWDMResult(0, WDM_RESULT_ID.OFFSET_LVL), 9);
        }

        [Fact]
        public void IntegralSignalPowerSumsTheIntegralRange()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            wdm.SetSignalPowerType(1);
            wdm.SetIntegralRange(0.105);                                        // チャネル ± 0.05 nm の11点

            Assert.True(wdm.Execute(trace, 0, 400));

            // Each expected level sums the 11 point powers around the channel, floor points
            // included, scaled by 0.01 / 0.05. Channel 2 has both of its -12 dBm points in the
            // window.
            double[] expected = { -16.986960375113473, -14.987201366890652, -15.975320404408222, -21.963606704955975 };
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(expected[i], wdm.GetWDMResult(i, WDM_RESULT_ID.LEVEL), 9);
            }
        }

        [Fact]
        public void NoiseAlgo1FitsOutToTheMidpointsBetweenChannels()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            wdm.SetNoiseAlgo(1);

            Assert.True(wdm.Execute(trace, 0, 400));

            Assert.Equal(1548.8, wdm.GetFittingWavelengthLeft(0), 9);           // 左隣なし: NoiseArea/2
            // The midpoint of 1549.0 and 1549.8 nm is 1549.4, which is also channel 1's left edge.
            Assert.Equal(1549.4, wdm.GetFittingWavelengthRight(0), 9);
            Assert.Equal(1549.4, wdm.GetFittingWavelengthLeft(1), 9);
            Assert.Equal(1549.7, wdm.GetFittingLeftWavelengthOnTraceRight(1), 9);
            // 1549.4 and 1550.2 nm are points 140 and 220.
            Assert.Equal(140, wdm.GetFittingPointLeft(1));
            Assert.Equal(220, wdm.GetFittingPointRight(1));
            // The floor at 1549.8 nm is -50 + 2 × (-0.2) = -50.4.
            Assert.Equal(-50.4, wdm.GetNoiseLv(1), 9);
        }

        [Fact]
        public void CubicFittingFollowsACurvedNoiseFloor()
        {
            // 雑音 -50 + 40 (λ - 1550)² dBm、1550 nm に -10 dBm のチャネル
            using var trace = TestTrace.Make(1549.5, 0.01, 101, wl => Math.Abs(wl - 1550) < 1e-6 ? -10 : -50 + 40 * (wl - 1550) * (wl - 1550));
            using var wdm = new WrapWDM();
            // Algorithm 1 is degree 3, which fits the quadratic floor exactly, so its value at
            // 1550 nm is -50.
            wdm.SetfittingAlgo(1);

            Assert.True(wdm.Execute(trace, 0, 100));

            Assert.Equal(1, wdm.GetNumberOfModePeak());
            Assert.Equal(-50, wdm.GetNoiseLv(0), 9);
        }

        [Fact]
        public void SlopeIsOutputOnlyWithItsFlagAndTiltAlways()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            Assert.True(wdm.Execute(trace, 0, 400));
            // Without the flag the slope keeps the cleared 0.
            Assert.Equal(0, wdm.GetSlopeNM());
            // チャネル番号 0..3 に対する最小二乗直線
            Assert.Equal(-1.9, wdm.GetChanelTiltSlope(), 9);
            Assert.Equal(-8.4, wdm.GetChannelTiltIntercept(), 9);

            wdm.SetOutputSlopeFlag(true);
            Assert.True(wdm.Execute(trace, 0, 400));
            // The frequency slope is positive because frequency falls as wavelength rises.
            Assert.Equal(-2.375, wdm.GetSlopeNM(), 6);
            Assert.Equal(19.032684364565775, wdm.GetSlopeTHz(), 6);
        }

        [Fact]
        public void ExecuteFailsWithoutResAccOrOutsideTheTrace()
        {
            using var trace = Channels();
            using var wdm = new WrapWDM();
            // 401 is one past the last point 400.
            Assert.False(wdm.Execute(trace, 0, 401));

            Assert.False(OsaUtility.LoadResAcc("no-such-ResAcc.txt"));
            Assert.False(wdm.Execute(trace, 0, 400));
        }
    }
}
