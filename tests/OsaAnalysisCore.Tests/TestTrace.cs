/*
 * Test helpers: write and load a fixed 0.05 nm ResAcc through the shared loader, build traces by
 * evaluating a level function at evenly spaced wavelengths, and convert mW to dBm.
 */
using System;
using System.IO;
using OSACoreWrapper;
using Xunit;

// ResAccはプロセス全体で1つなので、読込を外すテストと並行させない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OsaAnalysisCore.Tests
{
    /// <summary>テスト用のResAccと式から作るトレース</summary>
    internal static class TestTrace
    {
        /// <summary>テストで読み込むResAcc[nm]</summary>
        public const double ResAcc = 0.05;

        public static void LoadResAcc()
        {
            // The file has a fixed name in the temp folder and is rewritten on every call.
            string fileName = Path.Combine(Path.GetTempPath(), "OsaAnalysisCore.Tests.ResAcc.txt");
            File.WriteAllText(fileName, "0.05\n");
            Assert.True(OsaUtility.LoadResAcc(fileName));
        }

        /// <summary>start から step 間隔で count 点、各点のレベルは levelOf(波長)</summary>
        public static WrapTraceData Make(double start, double step, int count, Func<double, double> levelOf)
        {
            var levels = new double[count];
            for (int i = 0; i < count; i++)
            {
                levels[i] = levelOf(start + i * step);
            }
            // The end wavelength is the last sampled point, start + (count - 1) × step; for
            // example, 1540 + 2000 × 0.01 = 1560.
            return new WrapTraceData(start, start + (count - 1) * step, levels);
        }

        /// <summary>mW → dBm</summary>
        public static double Dbm(double mw)
        {
            // 0 mW gives negative infinity, so level functions use a floor such as -60 dBm
            // instead.
            return 10 * Math.Log10(mw);
        }
    }
}
