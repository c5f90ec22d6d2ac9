/*
 * FP-LD analysis: parameters with three algorithm switches, each choosing an entry in its own
 * four-entry threshold table, plus a result structure and Module1 functions that set defaults and
 * run the analysis. CoreFpldExecute checks the range and takes peak, width, edges and mean
 * wavelength from the shared spectrum analysis. It then converts the width to frequency and
 * wavenumber, counts mode peaks with the third table, and adds an offset to the summed power.
 * Parameter initialisation has to come first, so that the switches have a Max of 3 to clamp
 * against.
 */
using System;

namespace OSACoreWrapper
{
    /// <summary>FPLD解析パラメータ</summary>
    internal struct CFpldParam
    {
        /// <summary>スペクトル幅のアルゴリズム(0-3)</summary>
        public CShortParam AnalysisAlgoSw;
        /// <summary>平均波長のアルゴリズム(0-3)</summary>
        public CShortParam MeanWLThreshSet;
        /// <summary>モード本数のアルゴリズム(0-3)</summary>
        public CShortParam ModeNoAdjustment;
#pragma warning disable CS0649 // 表の2-4要素目は(&1要素目)[k]で参照
        /// <summary>スペクトル幅のしきい値表(4要素)</summary>
        public CThreshParam SpecWidthLimit, SpecWidthLimit1, SpecWidthLimit2, SpecWidthLimit3;
        /// <summary>平均波長のしきい値表(4要素)</summary>
        public CThreshParam MeanWLThresh, MeanWLThresh1, MeanWLThresh2, MeanWLThresh3;
        /// <summary>モード本数のしきい値表(4要素)</summary>
        public CThreshParam ModeNoThresh, ModeNoThresh1, ModeNoThresh2, ModeNoThresh3;
#pragma warning restore CS0649
        /// <summary>トータルパワーのオフセット[dB]</summary>
        public CDoubleParam TotalPowerOffset;
    }

    /// <summary>FPLD解析結果</summary>
    internal struct CFpld
    {
        public int PeakLevelWLPoint;
        public double PeakLevel;
        public int MeanWLPoint;
        public double MeanWavelength;
        public double SpectrumWidthWL;
        public double SpectrumWidthFreq;
        public double SpectrumWidthWNumber;
        public int ModeCount;
        public double TotalPower;
        public int HalfLWLPoint;
        public int HalfRWLPoint;
    }

    internal static unsafe partial class Module1
    {
        /// <summary>光速[nm*THz]</summary>
        public const double LightSpeed = 299792.458;

        /// <summary>FPLDパラメータの初期化(既定値)</summary>
        public static CFpldParam* CoreFpldParamInitialize(CFpldParam* param)
        {
            param->AnalysisAlgoSw.Max = 3;
            param->MeanWLThreshSet.Max = 3;
            param->ModeNoAdjustment.Max = 3;
            // The first member's address is treated as a four-entry array over the consecutive
            // table members.
            NativeMethods.CThreshParam_InitTable(&param->SpecWidthLimit);
            NativeMethods.CThreshParam_InitTable(&param->MeanWLThresh);
            NativeMethods.CThreshParam_InitTable(&param->ModeNoThresh);
            return param;
        }

        public static void CoreFpldParamTerminate(CFpldParam* param)
        {
        }

        public static CFpld* CoreFpldInitialize(CFpld* fpld)
        {
            return fpld;
        }

        public static void CoreFpldTerminate(CFpld* fpld)
        {
        }

        /// <summary>
        /// Results are read straight from the structure that Execute fills.
        /// </summary>
        public static CFpld* CoreFpldGetResult(CFpld* fpld)
        {
            return fpld;
        }

        /// <summary>FPLD解析(範囲がトレース外なら0)</summary>
        public static int CoreFpldExecute(CFpld* fpld, CAnalysisCommon* common, CTraceData* trace, CFpldParam* param, int startPoint, int endPoint)
        {
            // On failure the result fields keep their previous contents.
            if (!NativeMethods.CTraceData_CheckRange(trace, startPoint, endPoint))
            {
                return 0;
            }
            NativeMethods.CAnalysisCommon_AnalyzeSpectrum(common, trace, startPoint, endPoint,
                &param->AnalysisAlgoSw, &param->SpecWidthLimit, &param->MeanWLThreshSet, &param->MeanWLThresh,
                out fpld->PeakLevelWLPoint, out fpld->PeakLevel, out fpld->SpectrumWidthWL, out double leftWl, out double rightWl,
                out fpld->HalfLWLPoint, out fpld->HalfRWLPoint, out fpld->MeanWavelength, out fpld->MeanWLPoint);
            // Edges at 1549 and 1551 nm give |193.5394 - 193.2898| ≈ 0.2496 THz; Abs handles 1/λ
            // falling as λ rises.
            fpld->SpectrumWidthFreq = Math.Abs(LightSpeed / leftWl - LightSpeed / rightWl);
            // The factor 1e7 converts 1/nm to 1/cm; the same edges give about 8.33 cm⁻¹.
            fpld->SpectrumWidthWNumber = Math.Abs(1e7 / leftWl - 1e7 / rightWl);

            // モード本数: P - Th1 以上のモードピーク
            CThreshParam* modeNo = &(&param->ModeNoThresh)[param->ModeNoAdjustment.Value];
            // This call replaces the point list in common, and the mode count is the number it
            // returns.
            fpld->ModeCount = NativeMethods.CAnalysisCommon_SelectPoints(common, trace, startPoint, endPoint,
                fpld->PeakLevel - modeNo->Threshold1.Value, modeNo->ModeDiff.Value, true);

            // The offset in dB is added to the dBm sum.
            fpld->TotalPower = NativeMethods.CAnalysisCommon_CalcPower(trace, startPoint, endPoint) + param->TotalPowerOffset.Value;
            return 1;
        }
    }
}
