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
        public CDoubleParam Threshold1;
        public CDoubleParam Threshold2;
        public CDoubleParam K;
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
                    if ((i > startPoint && level[i - 1] >= level[i])
                        || level[i] - SideMinLevel(level, i, 1, endPoint) < modeDiff
                        || level[i] - SideMinLevel(level, i, -1, startPoint) < modeDiff)
                    {
                        continue;
                    }
                }
                common->PeakPoint[common->PeakCount++] = i;
            }
            return common->PeakCount;
        }

        /// <summary>点pointからdir方向へ、pointより高い点の手前またはlimitまでの最低レベル</summary>
        private static double SideMinLevel(double* level, int point, int dir, int limit)
        {
            double min = level[point];
            for (int j = point + dir; j * dir <= limit * dir && level[j] <= level[point]; j += dir)
            {
                min = Math.Min(min, level[j]);
            }
            return min;
        }

        /// <summary>範囲のパワー[dBm] = 10 log10( Σ10^(L/10) * 点間隔 / ResAcc )</summary>
        public static double CAnalysisCommon_CalcPower(CTraceData* trace, int startPoint, int endPoint)
        {
            double sum = 0;
            for (int i = startPoint; i <= endPoint; i++)
            {
                sum += Math.Pow(10, trace->Level[i] / 10);
            }
            return 10 * Math.Log10(sum * trace->Step / OsaUtility.ResAcc);
        }

        /// <summary>波長 center ± range/2 内の点のパワー[dBm]</summary>
        public static double CAnalysisCommon_CalcPowerIntegral(CTraceData* trace, double center, double range)
        {
            // 範囲端ちょうどの点を丸め誤差で落とさない
            double first = (center - range / 2 - trace->StartWavelength) / trace->Step - 1e-6;
            double last = (center + range / 2 - trace->StartWavelength) / trace->Step + 1e-6;
            return CAnalysisCommon_CalcPower(trace, Math.Max(0, (int)Math.Ceiling(first)), Math.Min(trace->PointCount - 1, (int)Math.Floor(last)));
        }
    }

    internal static unsafe partial class Module1
    {
        public static void CoreAnalysisCommonTerminate(CAnalysisCommon* common) => NativeMethods.CAnalysisCommon_Destroy(common);
    }
}
