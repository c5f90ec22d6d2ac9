/*
 * Checks WrapLED on a Gaussian for peak, 3 dB width, mean and integrated power. It also checks
 * that the mean settings act on the mean algorithm, using the mode spectrum from FpldTests.
 */
using System;
using OSACoreWrapper;
using Xunit;

namespace OsaAnalysisCore.Tests
{
    public class LedTests
    {
        public LedTests()
        {
            TestTrace.LoadResAcc();
        }

        [Fact]
        public void AnalysesAGaussianSpectrum()
        {
            // 1500..1600 nm を 0.1 nm 間隔、中心 1550 nm、σ 10 nm、頂点 0.01 mW のガウス形
            using var trace = TestTrace.Make(1500, 0.1, 1001, wl => TestTrace.Dbm(0.01 * Math.Exp(-(wl - 1550) * (wl - 1550) / 200)));
            using var led = new WrapLED();

            Assert.True(led.Execute(trace, 0, 1000));

            // exp(-(λ-1550)²/200) means σ = 10 nm. The 0.01 mW top is -20 dBm at point 500.
            Assert.Equal(500, led.GetPeakWavelengthPoint());
            Assert.Equal(-20, led.GetPeakLevel(), 9);
            // 3 dB 幅: exp(-x²/2σ²) = 10^-0.3 より 2σ√(0.6 ln10)
            Assert.Equal(20 * Math.Sqrt(0.6 * Math.Log(10)), led.GetSpectrumWidth(), 1e-3);
            Assert.Equal(1550, led.GetMeanWavelength(), 6);
            Assert.Equal(500, led.GetMeanWavelengthPoint());
            // A 3 dB width of about 23.5 nm puts the edges near 11.8 nm, about 118 points, either
            // side of 500.
            Assert.Equal(382, led.GetHalfWidthLeftPoint());
            Assert.Equal(618, led.GetHalfWidthRightPoint());
            // ∫p dλ = 0.01 σ √(2π) mW nm (±5σ の外は 1e-5 dB 未満)
            Assert.Equal(10 * Math.Log10(0.01 * 10 * Math.Sqrt(2 * Math.PI) / TestTrace.ResAcc), led.GetTotalPower(), 1e-5);
        }

        [Fact]
        public void MeanSettingsApplyToTheMeanAlgorithm()
        {
            using var trace = FpldTests.Modes();
            using var led = new WrapLED();
            led.SetAnalysisAlgo(2, WrapLED.MEAN_ANALYSIS);                    // RMS 20 dB: 1552 nm (-40 dBm) は外
            Assert.True(led.Execute(trace, 0, 800));
            // Mean and width settings are separate, so only the mean item switches to RMS here.
            Assert.Equal(1549.9671428571426, led.GetMeanWavelength(), 6);

            led.SetThresh1(35, WrapLED.MEAN_ANALYSIS);                         // 35 dB: 1552 nm も入る
            Assert.True(led.Execute(trace, 0, 800));
            Assert.Equal(1549.9678686183504, led.GetMeanWavelength(), 6);
        }
    }
}
