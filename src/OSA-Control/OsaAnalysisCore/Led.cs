/*
 * LED analysis: two algorithm switches with their four-entry threshold tables, a result structure,
 * and Module1 functions for defaults and execution. CoreLedExecute follows the FP-LD path through
 * the shared spectrum analysis. It discards the width edge wavelengths, computes no mode count or
 * frequency widths, and adds its own offset to the summed power.
 */
namespace OSACoreWrapper
{
    /// <summary>LED解析パラメータ</summary>
    internal struct CLedParam
    {
        /// <summary>スペクトル幅のアルゴリズム(0-3)</summary>
        public CShortParam AnalysisAlgoSw;
        /// <summary>平均波長のアルゴリズム(0-3)</summary>
        public CShortParam MeanWLThreshSet;
#pragma warning disable CS0649 // 表の2-4要素目は(&1要素目)[k]で参照
        /// <summary>スペクトル幅のしきい値表(4要素)</summary>
        public CThreshParam SpecWidthLimit, SpecWidthLimit1, SpecWidthLimit2, SpecWidthLimit3;
        /// <summary>平均波長のしきい値表(4要素)</summary>
        public CThreshParam MeanWLThresh, MeanWLThresh1, MeanWLThresh2, MeanWLThresh3;
#pragma warning restore CS0649
        /// <summary>トータルパワーのオフセット[dB]</summary>
        public CDoubleParam OffsetOfTotalPower;
    }

    /// <summary>LED解析結果</summary>
    internal struct CLed
    {
        public int PeakLevelWLPoint;
        public double PeakLevel;
        public int MeanWLPoint;
        public double MeanWavelength;
        public double SpectrumWidthWL;
        public double TotalPower;
        public int HalfLWLPoint;
        public int HalfRWLPoint;
    }

    internal static unsafe partial class Module1
    {
        /// <summary>LEDパラメータの初期化(既定値)</summary>
        public static CLedParam* CoreLedParamInitialize(CLedParam* param)
        {
            // A Max of 3 lets the short setters clamp each switch to a valid table index.
            param->AnalysisAlgoSw.Max = 3;
            param->MeanWLThreshSet.Max = 3;
            // Each call fills the four consecutive table members through the first member's
            // address.
            NativeMethods.CThreshParam_InitTable(&param->SpecWidthLimit);
            NativeMethods.CThreshParam_InitTable(&param->MeanWLThresh);
            return param;
        }

        public static void CoreLedParamTerminate(CLedParam* param)
        {
        }

        public static CLed* CoreLedInitialize(CLed* led)
        {
            return led;
        }

        public static void CoreLedTerminate(CLed* led)
        {
        }

        public static CLed* CoreLedGetResult(CLed* led)
        {
            return led;
        }

        /// <summary>LED解析(範囲がトレース外なら0)</summary>
        public static int CoreLedExecute(CLed* led, CAnalysisCommon* common, CTraceData* trace, CLedParam* param, int startPoint, int endPoint)
        {
            // A range outside the trace returns 0 and leaves the previous results in place.
            if (!NativeMethods.CTraceData_CheckRange(trace, startPoint, endPoint))
            {
                return 0;
            }
            // The edge wavelengths are discarded; only their nearest point indexes are kept.
            NativeMethods.CAnalysisCommon_AnalyzeSpectrum(common, trace, startPoint, endPoint,
                &param->AnalysisAlgoSw, &param->SpecWidthLimit, &param->MeanWLThreshSet, &param->MeanWLThresh,
                out led->PeakLevelWLPoint, out led->PeakLevel, out led->SpectrumWidthWL, out _, out _,
                out led->HalfLWLPoint, out led->HalfRWLPoint, out led->MeanWavelength, out led->MeanWLPoint);
            // Power is summed over the analysis range only, then shifted by the dB offset.
            led->TotalPower = NativeMethods.CAnalysisCommon_CalcPower(trace, startPoint, endPoint) + param->OffsetOfTotalPower.Value;
            return 1;
        }
    }
}
