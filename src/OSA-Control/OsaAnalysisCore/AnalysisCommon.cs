/*
 * Shared FP-LD and LED spectrum analysis: it selects points or mode peaks, derives a spectrum
 * centre and width by one of four algorithms, and sums power. AnalyzeSpectrum finds the highest
 * point and then calls CalcSpectrum twice, once with the width algorithm's table entry and once
 * with the mean-wavelength entry. It maps the resulting wavelengths back to point indexes.
 * CalcSpectrum fills the point list through SelectPoints and interpolates threshold crossings with
 * CrossWavelength. Each SelectPoints call frees and replaces the PeakPoint buffer in
 * CAnalysisCommon, so that buffer only ever reflects the latest call. The power sums divide by
 * OsaUtility.ResAcc, so ResAcc must be loaded first.
 */
using System;

namespace OSACoreWrapper
{
    /// <summary>解析共通部(モードピーク検索の結果を保持)</summary>
    internal unsafe struct CAnalysisCommon
    {
        /// <summary>検索した点の数</summary>
        public int PeakCount;
        /// <summary>検索した点(波長の昇順)</summary>
        public int* PeakPoint;
    }

    /// <summary>解析しきい値(アルゴリズム表の1要素、表は4要素で(&amp;表)[k]で参照)</summary>
    internal struct CThreshParam
    {
        /// <summary>
        /// Drop in dB below the highest level; THRESH crossings are found at this level, and mode
        /// peaks below it are ignored.
        /// </summary>
        public CDoubleParam Threshold1;
        /// <summary>
        /// Drop in dB below the highest level at which ENVELOPE finds its crossings.
        /// </summary>
        public CDoubleParam Threshold2;
        public CDoubleParam K;
        /// <summary>
        /// Minimum rise in dB that a mode peak must have over the lowest point on each side.
        /// </summary>
        public CDoubleParam ModeDiff;
        public CFlag ModeFitFlag;
    }

    internal static unsafe partial class NativeMethods
    {
        public static CAnalysisCommon* CAnalysisCommon_Construct(CAnalysisCommon* common)
        {
            return common;
        }

        public static void CAnalysisCommon_Destroy(CAnalysisCommon* common)
        {
            delete(common->PeakPoint);
        }

        /// <summary>
        /// しきい値以上の点を検索しPeakPointに保持(modePeak: モードピークのみ / それ以外: 全点)
        /// モードピーク: 左右それぞれ、より高い点の手前または範囲端までの最低レベルより modeDiff 以上高い極大点
        /// </summary>
        /// <returns>点の数</returns>
        public static int CAnalysisCommon_SelectPoints(CAnalysisCommon* common, CTraceData* trace, int startPoint, int endPoint, double thresh, double modeDiff, bool modePeak)
        {
            double* level = trace->Level;
            delete(common->PeakPoint);
            // One slot per point in the range keeps the count within the buffer, e.g. range 10..19
            // gets 10 ints.
            common->PeakPoint = (int*)@new((uint)(sizeof(int) * (endPoint - startPoint + 1)));
            common->PeakCount = 0;
            for (int i = startPoint; i <= endPoint; i++)
            {
                if (level[i] < thresh)
                {
                    continue;
                }
                if (modePeak)
                {
                    // A mode peak must rise strictly from its left neighbour (the range's first
                    // point is exempt) and stand at least modeDiff above the lowest level on each
                    // side. For levels 0, 5, 3, 6, 1 and modeDiff 3, point 1 fails because its
                    // right side only falls to 3 before reaching the higher 6. Point 3 passes,
                    // with 6 over side minima of 0 and 1.
                    if ((i > startPoint && level[i - 1] >= level[i])
                        || level[i] - SideMinLevel(level, i, 1, endPoint) < modeDiff
                        || level[i] - SideMinLevel(level, i, -1, startPoint) < modeDiff)
                    {
                        continue;
                    }
                }
                // Absolute trace indexes are stored in ascending order, which later code relies on
                // to find the outermost peaks.
                common->PeakPoint[common->PeakCount++] = i;
            }
            return common->PeakCount;
        }

        /// <summary>点pointからdir方向へ、pointより高い点の手前またはlimitまでの最低レベル</summary>
        private static double SideMinLevel(double* level, int point, int dir, int limit)
        {
            double min = level[point];
            // Multiplying by dir lets one condition test j <= limit going right and j >= limit
            // going left. Points equal to the start level are walked through; the first higher
            // point stops the walk.
            for (int j = point + dir; j * dir <= limit * dir && level[j] <= level[point]; j += dir)
            {
                min = Math.Min(min, level[j]);
            }
            return min;
        }

        /// <summary>しきい値表(4要素)の初期値: 0 THRESH, 1 ENVELOPE, 2 RMS, 3 PEAK RMS</summary>
        public static void CThreshParam_InitTable(CThreshParam* table)
        {
            table[0].Threshold1.Value = 3;
            table[0].K.Value = 1;
            table[1].Threshold1.Value = 20;
            table[1].Threshold2.Value = 3;
            table[1].K.Value = 1;
            table[2].Threshold1.Value = 20;
            table[2].K.Value = 2.35;
            table[3].Threshold1.Value = 20;
            table[3].K.Value = 2.35;
            // Every entry starts with a 3 dB mode difference; fields not set above keep their
            // prior values.
            for (int k = 0; k < 4; k++)
            {
                table[k].ModeDiff.Value = 3;
            }
        }

        /// <summary>
        /// FPLD・LED共通の解析: 最高点、スペクトル幅(widthTable[widthSw])と半値幅端、平均波長(meanTable[meanSw])
        /// </summary>
        public static void CAnalysisCommon_AnalyzeSpectrum(CAnalysisCommon* common, CTraceData* trace, int startPoint, int endPoint,
            CShortParam* widthSw, CThreshParam* widthTable, CShortParam* meanSw, CThreshParam* meanTable,
            out int peakPoint, out double peakLevel, out double width, out double leftWavelength, out double rightWavelength,
            out int halfLPoint, out int halfRPoint, out double meanWavelength, out int meanPoint)
        {
            peakPoint = CTraceData_GetPeakPoint(trace, startPoint, endPoint);
            peakLevel = trace->Level[peakPoint];
            // The switch value indexes the four-entry table directly, so it must lie in 0..3;
            // CShortParam_SetShort clamps it there once Max is 3.
            CAnalysisCommon_CalcSpectrum(common, trace, startPoint, endPoint, peakPoint, widthSw->Value, &widthTable[widthSw->Value], out double center, out width);
            // Edges are rebuilt as centre ± width/2, so they include the K factor; centre 1550 and
            // width 2 give 1549 and 1551.
            leftWavelength = center - width / 2;
            rightWavelength = center + width / 2;
            halfLPoint = CTraceData_GetPoint(trace, leftWavelength);
            halfRPoint = CTraceData_GetPoint(trace, rightWavelength);
            // This second call replaces the point list left by the width calculation, and only its
            // centre is kept.
            CAnalysisCommon_CalcSpectrum(common, trace, startPoint, endPoint, peakPoint, meanSw->Value, &meanTable[meanSw->Value], out meanWavelength, out _);
            meanPoint = CTraceData_GetPoint(trace, meanWavelength);
        }

        /// <summary>
        /// スペクトルの中心と幅(algo: 0 THRESH, 1 ENVELOPE, 2 RMS, 3 PEAK RMS)
        /// </summary>
        public static void CAnalysisCommon_CalcSpectrum(CAnalysisCommon* common, CTraceData* trace, int startPoint, int endPoint, int peakPoint,
            short algo, CThreshParam* thresh, out double center, out double width)
        {
            double* level = trace->Level;
            // The threshold is relative to the highest level, e.g. a peak of -10 dBm with
            // Threshold1 3 gives -13 dBm.
            double thresh1 = level[peakPoint] - thresh->Threshold1.Value;
            double left, right;
            if (algo == 0 && thresh->ModeFitFlag.Status == 0)
            {
                // THRESH: 最高点から左右へ、P - Th1 を下回る所
                int count = CAnalysisCommon_SelectPoints(common, trace, startPoint, endPoint, double.NegativeInfinity, 0, false);
                left = CrossWavelength(trace, common->PeakPoint, count, peakPoint - startPoint, -1, thresh1);
                right = CrossWavelength(trace, common->PeakPoint, count, peakPoint - startPoint, 1, thresh1);
            }
            else
            {
                // RMSは P - Th1 以上の全点、それ以外は P - Th1 以上のモードピーク(なければ最高点)
                int count = CAnalysisCommon_SelectPoints(common, trace, startPoint, endPoint, thresh1, thresh->ModeDiff.Value, algo != 2);
                int* point = common->PeakPoint;
                // Falling back to the highest point keeps count at least 1, so the weighted sums
                // have a non-zero divisor and point[count - 1] is valid.
                if (count == 0)
                {
                    point[count++] = peakPoint;
                }
                if (algo >= 2)
                {
                    // RMS / PEAK RMS: パワー重み付きの平均と標準偏差(最高点からの差で計算)
                    double peakWl = CTraceData_GetWavelength(trace, peakPoint);
                    double sum = 0, sumX = 0, sumX2 = 0;
                    for (int k = 0; k < count; k++)
                    {
                        double p = Math.Pow(10, level[point[k]] / 10);
                        double x = CTraceData_GetWavelength(trace, point[k]) - peakWl;
                        sum += p;
                        sumX += p * x;
                        sumX2 += p * x * x;
                    }
                    // The weighted mean offset is added back to the peak wavelength; shifting x
                    // does not change the variance. A single point gives its own wavelength and
                    // width 0.
                    center = peakWl + sumX / sum;
                    width = thresh->K.Value * Math.Sqrt(sumX2 / sum - (sumX / sum) * (sumX / sum));
                    return;
                }
                if (algo == 0)
                {
                    // THRESH (Mode Fit): 両端のモードピーク
                    left = CTraceData_GetWavelength(trace, point[0]);
                    right = CTraceData_GetWavelength(trace, point[count - 1]);
                }
                else
                {
                    // ENVELOPE: モードピークを結ぶ折れ線で、最大のモードピークから左右へ P - Th2 を下回る所
                    int top = 0;
                    for (int k = 1; k < count; k++)
                    {
                        if (level[point[k]] > level[point[top]])
                        {
                            top = k;
                        }
                    }
                    // This threshold is measured from the trace's highest level, not from the
                    // level of the top mode peak.
                    double thresh2 = level[peakPoint] - thresh->Threshold2.Value;
                    left = CrossWavelength(trace, point, count, top, -1, thresh2);
                    right = CrossWavelength(trace, point, count, top, 1, thresh2);
                }
            }
            center = (left + right) / 2;
            // For THRESH and ENVELOPE, the width is K times the edge distance; with the default K
            // of 1 it is the raw distance.
            width = thresh->K.Value * (right - left);
        }

        /// <summary>
        /// points[from] から dir 方向へたどり、最初に thresh を下回る2点間を直線補間した波長(下回らなければ端の点の波長)
        /// </summary>
        private static double CrossWavelength(CTraceData* trace, int* points, int count, int from, int dir, double thresh)
        {
            int j = from;
            // The walk continues while the next list point stays at or above thresh; trace points
            // between list entries are not examined.
            while (j + dir >= 0 && j + dir < count && trace->Level[points[j + dir]] >= thresh)
            {
                j += dir;
            }
            double inWl = CTraceData_GetWavelength(trace, points[j]);
            // If the list ends without a crossing, that end point's wavelength is returned without
            // extrapolation.
            if (j + dir < 0 || j + dir >= count)
            {
                return inWl;
            }
            double inLevel = trace->Level[points[j]];
            double outLevel = trace->Level[points[j + dir]];
            // Linear interpolation between the last point above the threshold and the first below
            // it, e.g. -10 dBm at 1550.0 and -20 dBm at 1550.1 with thresh -13 give 1550.03 nm.
            return inWl + (CTraceData_GetWavelength(trace, points[j + dir]) - inWl) * (inLevel - thresh) / (inLevel - outLevel);
        }

        /// <summary>範囲のパワー[dBm] = 10 log10( Σ10^(L/10) * 点間隔 / ResAcc )</summary>
        public static double CAnalysisCommon_CalcPower(CTraceData* trace, int startPoint, int endPoint)
        {
            double sum = 0;
            for (int i = startPoint; i <= endPoint; i++)
            {
                sum += Math.Pow(10, trace->Level[i] / 10);
            }
            // The linear power sum is scaled by step over ResAcc, e.g. two 0 dBm points with a
            // step equal to ResAcc give 10·log10(2) ≈ 3.01 dBm.
            return 10 * Math.Log10(sum * trace->Step / OsaUtility.ResAcc);
        }

        /// <summary>波長 center ± range/2 内の点のパワー[dBm]</summary>
        public static double CAnalysisCommon_CalcPowerIntegral(CTraceData* trace, double center, double range)
        {
            // 範囲端ちょうどの点を丸め誤差で落とさない
            double first = (center - range / 2 - trace->StartWavelength) / trace->Step - 1e-6;
            double last = (center + range / 2 - trace->StartWavelength) / trace->Step + 1e-6;
            // The first index rounds up and the last rounds down, both clamped to the trace; start
            // 1550, step 0.1, centre 1550.5 and range 0.2 select points 4 through 6. A range
            // wholly outside the trace leaves first above last, so nothing is summed.
            return CAnalysisCommon_CalcPower(trace, Math.Max(0, (int)Math.Ceiling(first)), Math.Min(trace->PointCount - 1, (int)Math.Floor(last)));
        }
    }

    internal static unsafe partial class Module1
    {
        public static CAnalysisCommon* CoreAnalysisCommonInitialize(CAnalysisCommon* common) => NativeMethods.CAnalysisCommon_Construct(common);
        public static void CoreAnalysisCommonTerminate(CAnalysisCommon* common) => NativeMethods.CAnalysisCommon_Destroy(common);
    }
}
