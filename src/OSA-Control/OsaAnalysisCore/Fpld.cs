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
        public static void CoreFpldParamTerminate(CFpldParam* param)
        {
        }

        public static void CoreFpldTerminate(CFpld* fpld)
        {
        }

        public static CFpld* CoreFpldGetResult(CFpld* fpld)
        {
            return fpld;
        }

        public static int CoreFpldExecute(CFpld* fpld, CAnalysisCommon* common, CTraceData* trace, CFpldParam* param, int startPoint, int endPoint)
        {
            return 0;
        }
    }
}
