using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>WDM解析パラメータ(オフセットはQRAMWrapper.csの参照位置)</summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CWdmParam
    {
        [FieldOffset(24)] public CDoubleParam ThreshLevel;
        [FieldOffset(64)] public CDoubleParam ModeDiff;
        [FieldOffset(104)] public CDoubleParam DisplayMask;
        [FieldOffset(144)] public CFlag DisplayMaskFlag;
        [FieldOffset(148)] public CShortParam NoiseAlgo;
        [FieldOffset(156)] public CShortParam FittingAlgo;
        [FieldOffset(168)] public CDoubleParam NoiseArea;
        [FieldOffset(208)] public CDoubleParam MaskArea;
        [FieldOffset(248)] public CDoubleParam NoiseBandWidth;
        [FieldOffset(288)] public CFlag DualTraceFlag;
        [FieldOffset(292)] public CShortParam DisplayType;
        [FieldOffset(300)] public CShortParam ChannelRelation;
        [FieldOffset(308)] public CShortParam RefChannelMode;
        [FieldOffset(316)] public CLongParam RefChannel;
        [FieldOffset(332)] public CFlag OutputSlopeFlag;
        [FieldOffset(336)] public CFlag PointDisplayFlag;
        [FieldOffset(340)] public CShortParam SignalPowerType;
        [FieldOffset(352)] public CDoubleParam IntegralRange;
    }

    /// <summary>グリッドパラメータ(参照するメンバなし)</summary>
    internal struct CGridParam
    {
    }

    /// <summary>WDM解析のチャネル結果(216バイト)</summary>
    [StructLayout(LayoutKind.Explicit, Size = 216)]
    internal struct CWdmChannel
    {
        [FieldOffset(4)] public int PeakPoint;
        [FieldOffset(16)] public double Wavelength;
        [FieldOffset(24)] public double Level;
        [FieldOffset(32)] public double NoiseLevel;
        [FieldOffset(40)] public double Noise;
        [FieldOffset(48)] public double Snr;
        [FieldOffset(56)] public double OffsetWavelength;
        [FieldOffset(64)] public double OffsetLevel;
        [FieldOffset(72)] public double Spacing;
        [FieldOffset(80)] public double LevelDiff;
        [FieldOffset(112)] public double RightFittingWidth;
        [FieldOffset(120)] public double LeftFittingWidth;
        [FieldOffset(128)] public double RightInnerWidth;
        [FieldOffset(136)] public double LeftInnerWidth;
        [FieldOffset(152)] public int RightFittingPoint;
        [FieldOffset(156)] public int LeftFittingPoint;
    }

    /// <summary>WDM解析結果のワーク(チャネルは最大1026、(&amp;Channel)[i]で参照)</summary>
    [StructLayout(LayoutKind.Explicit, Size = 221680)]
    internal struct CWdmWork
    {
        public const int MaxChannel = 1026;

        [FieldOffset(4)] public short ChannelCount;
        [FieldOffset(32)] public CWdmChannel Channel;
        [FieldOffset(221648)] public double SlopeNM;
        [FieldOffset(221656)] public double SlopeTHz;
        [FieldOffset(221664)] public double TiltIntercept;
        [FieldOffset(221672)] public double TiltSlope;
    }

    /// <summary>WDM解析</summary>
    internal unsafe struct CWdm
    {
        public CWdmWork* Work;
    }

    /// <summary>アドバンストマーカ(保持するメンバなし、12バイト以内)</summary>
    internal struct CAdvancedMarker
    {
    }

    internal static unsafe partial class NativeMethods
    {
        public static void CWdmParam_Destroy(CWdmParam* param)
        {
        }

        public static void CGridParam_Destroy(CGridParam* param)
        {
        }

        public static void CWdm_Destroy(CWdm* wdm)
        {
            delete(wdm->Work);
        }

        public static CWdmWork* CWdm_GetWork(CWdm* wdm)
        {
            return wdm->Work;
        }

        public static CAdvancedMarker* CAdvancedMarker_Construct(CAdvancedMarker* marker)
        {
            return marker;
        }

        public static void CAdvancedMarker_Destroy(CAdvancedMarker* marker)
        {
        }

        /// <summary>マーカ波長 ± integralRange/2 のパワー[dBm]</summary>
        public static double CAdvancedMarker_CalcPowerIntegral(CAdvancedMarker* marker, CTraceData* trace, double markerWl, double integralRange)
        {
            return CAnalysisCommon_CalcPowerIntegral(trace, markerWl, integralRange);
        }
    }
}
