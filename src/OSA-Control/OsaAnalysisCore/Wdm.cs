/*
 * Runs WDM channel analysis on a trace, using structs reached through pointers. CWdm_Construct
 * allocates one CWdmWork. CWdm_Execute clears and refills it, CWdm_GetWork hands it out, and
 * CWdm_Destroy frees it, so Execute and GetWork belong between Construct and Destroy. Execute
 * takes the peaks from the shared peak selection and keeps them as channels. For each channel it
 * derives offsets from a reference channel and differences from the left neighbour. It fits a
 * polynomial to the noise on both sides of each channel to get noise and SNR, then fits straight
 * lines for tilt and slope. Every fit goes through one least-squares routine solved by Gaussian
 * elimination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>WDM解析パラメータ(バイトオフセット固定)</summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CWdmParam
    {
        /// <summary>
        /// Each field sits at a fixed byte offset, so any code that relies on this layout needs
        /// these offsets kept. The bytes between fields are never named in the shown code.
        /// </summary>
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
        /// <summary>
        /// Only CWdm_Execute writes these fields. Unnamed bytes within the 216-byte record stay
        /// zero after its clear.
        /// </summary>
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
        /// <summary>
        /// MaxChannel caps the channel loop in CWdm_Execute and sets RefChannel.Max to MaxChannel -
        /// 1.
        /// </summary>
        public const int MaxChannel = 1026;

        [FieldOffset(4)] public short ChannelCount;
        /// <summary>
        /// Channel is the first of MaxChannel consecutive CWdmChannel records, reached as
        /// (&amp;Channel)[i]. The records end at 32 + 1026 × 216 = 221648, which is exactly where
        /// SlopeNM starts, so the tail fields sit just past the last channel.
        /// </summary>
        [FieldOffset(32)] public CWdmChannel Channel;
        [FieldOffset(221648)] public double SlopeNM;
        [FieldOffset(221656)] public double SlopeTHz;
        [FieldOffset(221664)] public double TiltIntercept;
        /// <summary>
        /// TiltSlope ends at 221672 + 8 = 221680, the declared Size.
        /// </summary>
        [FieldOffset(221672)] public double TiltSlope;
    }

    /// <summary>WDM解析</summary>
    internal unsafe struct CWdm
    {
        /// <summary>
        /// Work points to the heap block allocated in CWdm_Construct and is the only state CWdm
        /// carries.
        /// </summary>
        public CWdmWork* Work;
    }

    /// <summary>アドバンストマーカ(保持するメンバなし、12バイト以内)</summary>
    internal struct CAdvancedMarker
    {
    }

    internal static unsafe partial class NativeMethods
    {
        /// <summary>WDMパラメータの初期化(既定値)</summary>
        public static CWdmParam* CWdmParam_Construct(CWdmParam* param)
        {
            // Defaults: threshold 20 dB below the peak, mode difference 3, display mask -100,
            // noise area 0.4, mask area 0.2, noise bandwidth 0.1 and integral range 0.1. For the
            // switch fields only Max is written; for example, RefChannel.Max = 1025 is the last
            // channel index. Nothing here zeroes the rest of the struct.
            param->ThreshLevel.Value = 20;
            param->ModeDiff.Value = 3;
            param->DisplayMask.Value = -100;
            param->NoiseAlgo.Max = 1;
            param->FittingAlgo.Max = 3;
            param->NoiseArea.Value = 0.4;
            param->MaskArea.Value = 0.2;
            param->NoiseBandWidth.Value = 0.1;
            param->DisplayType.Max = short.MaxValue;
            param->ChannelRelation.Max = short.MaxValue;
            param->RefChannelMode.Max = 1;
            param->RefChannel.Max = CWdmWork.MaxChannel - 1;
            param->SignalPowerType.Max = 1;
            param->IntegralRange.Value = 0.1;
            return param;
        }

        public static void CWdmParam_Destroy(CWdmParam* param)
        {
        }

        public static CGridParam* CGridParam_Construct(CGridParam* param)
        {
            return param;
        }

        public static void CGridParam_Destroy(CGridParam* param)
        {
        }

        public static CWdm* CWdm_Construct(CWdm* wdm)
        {
            // Allocates the full 221680-byte work, so every channel slot exists. The contents are
            // not set here, but CWdm_Execute clears the whole block before use.
            wdm->Work = (CWdmWork*)@new((uint)sizeof(CWdmWork));
            return wdm;
        }

        public static void CWdm_Destroy(CWdm* wdm)
        {
            // Frees the block from CWdm_Construct without resetting Work, so the CWdm must not be
            // used after this.
            delete(wdm->Work);
        }

        /// <summary>
        /// Returns the work block itself, so values read through it change on the next Execute.
        /// </summary>
        public static CWdmWork* CWdm_GetWork(CWdm* wdm)
        {
            return wdm->Work;
        }

        /// <summary>
        /// WDM解析(範囲がトレース外なら0): チャネル、基準チャネルとの差、隣との差、雑音とSNR、スロープ、チルト
        /// </summary>
        public static int CWdm_Execute(CWdm* wdm, CAnalysisCommon* common, CTraceData* trace, CWdmParam* param, int startPoint, int endPoint)
        {
            CWdmWork* work = wdm->Work;
            // Clearing first means a failed range check still leaves a zero result set with
            // ChannelCount 0. Fields skipped later, such as channel 0's Spacing and LevelDiff or
            // the slopes when their flag is off, also read as 0.
            NativeMemory.Clear(work, (nuint)sizeof(CWdmWork));
            if (!CTraceData_CheckRange(trace, startPoint, endPoint))
            {
                return 0;
            }

            // チャネル: P - ThreshLevel 以上のモードピーク(表示マスク未満は除く)
            double thresh = trace->Level[CTraceData_GetPeakPoint(trace, startPoint, endPoint)] - param->ThreshLevel.Value;
            // thresh is the level at the trace's peak point minus ThreshLevel; a -8 dBm peak with
            // the default 20 dB gives -28 dBm. SelectPoints yields peakCount entries in
            // common->PeakPoint, which the loop reads by index.
            int peakCount = CAnalysisCommon_SelectPoints(common, trace, startPoint, endPoint, thresh, param->ModeDiff.Value, true);
            CWdmChannel* channel = &work->Channel;
            int count = 0;
            int refNo = 0;
            // The loop stops at MaxChannel even if more peaks exist, so writes stay inside the
            // channel records.
            for (int k = 0; k < peakCount && count < CWdmWork.MaxChannel; k++)
            {
                int point = common->PeakPoint[k];
                // Masked peaks are skipped before count advances, so the kept channels stay
                // contiguous. With mask -11, channels at -10 and -8 dBm remain as 0 and 1.
                if (param->DisplayMaskFlag.Status != 0 && trace->Level[point] < param->DisplayMask.Value)
                {
                    continue;
                }
                CWdmChannel* ch = &channel[count];
                ch->PeakPoint = point;
                ch->Wavelength = CTraceData_GetWavelength(trace, point);
                // Level is the peak point's level, or for any SignalPowerType other than 0 the
                // integrated power around the channel wavelength. The reference search below
                // compares whichever of these was chosen.
                ch->Level = (param->SignalPowerType.Value == 0) ? trace->Level[point]
                    : CAnalysisCommon_CalcPowerIntegral(trace, ch->Wavelength, param->IntegralRange.Value);
                // refNo tracks the highest Level so far. The first channel compares with itself,
                // and a tie keeps the earlier channel.
                if (ch->Level > channel[refNo].Level)
                {
                    refNo = count;
                }
                count++;
            }
            work->ChannelCount = (short)count;
            // A chosen reference is used only in mode 1 and only when that index exists among the
            // kept channels. Otherwise the highest channel stays; for example, RefChannel 9 with
            // four channels falls back to the maximum.
            if (param->RefChannelMode.Value == 1 && param->RefChannel.Value < count)
            {
                refNo = param->RefChannel.Value;
            }

            // FittingAlgo 0, 1, 2 or 3 selects noise-fit degree 1, 3, 4 or 5.
            int degree = new[] { 1, 3, 4, 5 }[param->FittingAlgo.Value];
            // These lists collect x values for the tilt fit (channel index) and the slope fits
            // (wavelength and frequency offsets). Each is paired with the same level list.
            var index = new List<double>();
            var wavelength = new List<double>();
            var freq = new List<double>();
            var level = new List<double>();
            for (int i = 0; i < count; i++)
            {
                CWdmChannel* ch = &channel[i];
                // Offsets are computed in this second loop because the reference is only known
                // once all channels exist.
                ch->OffsetWavelength = ch->Wavelength - channel[refNo].Wavelength;
                ch->OffsetLevel = ch->Level - channel[refNo].Level;
                // Channel 0 has no left neighbour, so its Spacing and LevelDiff keep the cleared
                // 0.
                if (i > 0)
                {
                    ch->Spacing = ch->Wavelength - channel[i - 1].Wavelength;
                    ch->LevelDiff = ch->Level - channel[i - 1].Level;
                }

                // 雑音フィッティング範囲: 内側 MaskArea/2 から外側 NoiseArea/2 (NoiseAlgo 1: 外側は隣のチャネルとの中点)
                ch->LeftInnerWidth = param->MaskArea.Value / 2;
                ch->RightInnerWidth = param->MaskArea.Value / 2;
                // With NoiseAlgo 1 the outer edge reaches the midpoint to each neighbour, and the
                // outermost sides fall back to NoiseArea/2. For example, channels at 1549.0 and
                // 1549.8 nm give 0.4 nm on the sides facing each other, while the first channel's
                // left side is 0.2 nm.
                ch->LeftFittingWidth = (param->NoiseAlgo.Value == 1 && i > 0) ? ch->Spacing / 2 : param->NoiseArea.Value / 2;
                ch->RightFittingWidth = (param->NoiseAlgo.Value == 1 && i < count - 1) ? (channel[i + 1].Wavelength - ch->Wavelength) / 2 : param->NoiseArea.Value / 2;
                // These trace indices for the outer edges only bound the scan in
                // CWdm_CalcNoiseLevel.
                ch->LeftFittingPoint = CTraceData_GetPoint(trace, ch->Wavelength - ch->LeftFittingWidth);
                ch->RightFittingPoint = CTraceData_GetPoint(trace, ch->Wavelength + ch->RightFittingWidth);
                ch->NoiseLevel = CWdm_CalcNoiseLevel(trace, startPoint, endPoint, ch, degree);
                // Noise rescales the fitted floor from ResAcc to NoiseBandWidth: 0.1 nm over 0.05
                // nm adds 10 log10(2), about 3.01 dB.
                ch->Noise = ch->NoiseLevel + 10 * Math.Log10(param->NoiseBandWidth.Value / OsaUtility.ResAcc);
                ch->Snr = ch->Level - ch->Noise;

                index.Add(i);
                // Wavelength and frequency are taken as offsets from channel 0. Shifting x this
                // way leaves the fitted slope unchanged.
                wavelength.Add(ch->Wavelength - channel[0].Wavelength);
                freq.Add(Module1.LightSpeed / ch->Wavelength - Module1.LightSpeed / channel[0].Wavelength);
                level.Add(ch->Level);
            }

            // チルト: チャネル番号に対するレベルの最小二乗直線(1チャネルなら傾き0)
            if (count > 0)
            {
                // With one channel the degree drops to 0, so the intercept is that channel's level
                // and the slope is set to 0. Levels -10, -8, -12, -15 against indices 0..3 give
                // slope -1.9 and intercept -8.4.
                double[] tilt = CWdm_FitPolynomial(index, level, Math.Min(1, count - 1));
                work->TiltIntercept = tilt[0];
                work->TiltSlope = (count > 1) ? tilt[1] : 0;
            }
            // スロープ: 波長・周波数に対するレベルの最小二乗直線の傾き
            if (param->OutputSlopeFlag.Status != 0 && count > 1)
            {
                // Slopes need the flag and at least two channels, otherwise they stay 0 from the
                // clear. The same levels against wavelength offsets 0, 0.8, 1.6 and 2.4 nm give
                // -1.9 / 0.8 = -2.375 per nm.
                work->SlopeNM = CWdm_FitPolynomial(wavelength, level, 1)[1];
                work->SlopeTHz = CWdm_FitPolynomial(freq, level, 1)[1];
            }
            // Returns 1 after a completed analysis even when no channel was kept.
            return 1;
        }

        /// <summary>左右のフィッティング範囲の点(dB)の最小二乗多項式のチャネル波長での値</summary>
        private static double CWdm_CalcNoiseLevel(CTraceData* trace, int startPoint, int endPoint, CWdmChannel* ch, int degree)
        {
            // 波長はチャネルからの差を外側の幅で割って -1..1 にする(チャネル波長での値は0次の係数)
            double scale = Math.Max(ch->LeftFittingWidth, ch->RightFittingWidth);
            // scale is the wider outer width, so all kept x values lie in -1..1. With widths 0.2
            // and 0.4, the narrower side only reaches ±0.5.
            var x = new List<double>();
            var y = new List<double>();
            // The scan covers one extra point on each side of the fitting points, clamped to
            // startPoint..endPoint. The wavelength test below, not the index, decides which points
            // count.
            for (int i = Math.Max(startPoint, ch->LeftFittingPoint - 1); i <= Math.Min(endPoint, ch->RightFittingPoint + 1); i++)
            {
                double d = CTraceData_GetWavelength(trace, i) - ch->Wavelength;
                // A point counts only in the band between the inner width and the outer width on
                // its side. This excludes the channel and its skirt within MaskArea/2.
                if ((d >= -ch->LeftFittingWidth && d <= -ch->LeftInnerWidth) || (d >= ch->RightInnerWidth && d <= ch->RightFittingWidth))
                {
                    x.Add(d / scale);
                    y.Add(trace->Level[i]);
                }
            }
            // x is 0 at the channel wavelength, so the fitted value there is coefficient 0. With
            // no points in either band every sum is zero, and the result is NaN.
            return CWdm_FitPolynomial(x, y, degree)[0];
        }

        /// <summary>最小二乗多項式の係数(正規方程式をガウス消去で解く)</summary>
        private static double[] CWdm_FitPolynomial(List<double> x, List<double> y, int degree)
        {
            // n coefficients need an n × (n+1) augmented matrix. Columns 0..n-1 hold Σ x^(r+c) and
            // column n holds Σ x^r·y.
            int n = degree + 1;
            var a = new double[n, n + 1];
            for (int i = 0; i < x.Count; i++)
            {
                for (int r = 0; r < n; r++)
                {
                    for (int c = 0; c < n; c++)
                    {
                        a[r, c] += Math.Pow(x[i], r + c);
                    }
                    a[r, n] += Math.Pow(x[i], r) * y[i];
                }
            }
            // Forward elimination uses each diagonal entry in turn, with no row exchange, leaving
            // the matrix upper triangular.
            for (int r = 0; r < n; r++)
            {
                for (int q = r + 1; q < n; q++)
                {
                    double f = a[q, r] / a[r, r];
                    for (int c = r; c <= n; c++)
                    {
                        a[q, c] -= f * a[r, c];
                    }
                }
            }
            var coef = new double[n];
            // Back substitution solves coef[n-1] first, and each earlier row subtracts the
            // coefficients already known. The result is in ascending powers, with coef[0] the
            // constant term.
            for (int r = n - 1; r >= 0; r--)
            {
                double v = a[r, n];
                for (int c = r + 1; c < n; c++)
                {
                    v -= a[r, c] * coef[c];
                }
                coef[r] = v / a[r, r];
            }
            return coef;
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
            // The range is centred on markerWl, and the marker pointer plays no part in the
            // result.
            return CAnalysisCommon_CalcPowerIntegral(trace, markerWl, integralRange);
        }
    }
}
