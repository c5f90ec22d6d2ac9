/*
 * Unmanaged trace storage: CTraceData holds a point count, start wavelength, step and level array.
 * NativeMethods helpers convert between point index and wavelength, check ranges and find the
 * highest point. WrapTraceData allocates the structure and copies the levels in its constructor,
 * and hands the raw pointer to analyzers through GetTraceData. Dispose frees both blocks, after
 * which that pointer must not be used.
 */
using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>トレースデータ(開始波長から等間隔の点のレベル)</summary>
    internal unsafe struct CTraceData
    {
        /// <summary>点数</summary>
        public int PointCount;
        /// <summary>開始波長[nm]</summary>
        public double StartWavelength;
        /// <summary>点間隔[nm]</summary>
        public double Step;
        /// <summary>レベル[dBm]</summary>
        public double* Level;
    }

    internal static unsafe partial class NativeMethods
    {
        /// <summary>点の波長[nm]</summary>
        public static double CTraceData_GetWavelength(CTraceData* trace, int point)
        {
            // E.g. start 1550, step 0.1 and point 3 give 1550.3 nm.
            return trace->StartWavelength + point * trace->Step;
        }

        /// <summary>波長に最も近い点</summary>
        public static int CTraceData_GetPoint(CTraceData* trace, double wavelength)
        {
            // Rounds to the nearest index and clamps, so wavelengths beyond either end map to the
            // first or last point.
            return Math.Clamp((int)Math.Round((wavelength - trace->StartWavelength) / trace->Step), 0, trace->PointCount - 1);
        }

        /// <summary>解析範囲がトレース内か</summary>
        public static bool CTraceData_CheckRange(CTraceData* trace, int startPoint, int endPoint)
        {
            // Both ends are inclusive indexes.
            return startPoint >= 0 && endPoint < trace->PointCount && startPoint <= endPoint;
        }

        /// <summary>範囲内の最高点</summary>
        public static int CTraceData_GetPeakPoint(CTraceData* trace, int startPoint, int endPoint)
        {
            int peak = startPoint;
            for (int i = startPoint + 1; i <= endPoint; i++)
            {
                // The strict comparison keeps the leftmost point among equal maxima.
                if (trace->Level[i] > trace->Level[peak])
                {
                    peak = i;
                }
            }
            return peak;
        }
    }

    /// <summary>
    /// トレースデータラッパークラス
    /// </summary>
    public class WrapTraceData : IDisposable
    {
        /// <summary>トレースデータのポインタ保持用</summary>
        private unsafe CTraceData* traceData = null;

        /// <summary>
        /// 開始波長から停止波長まで等間隔のレベルでトレースを作成
        /// </summary>
        /// <param name="startWavelength">開始波長[nm]</param>
        /// <param name="stopWavelength">停止波長[nm]</param>
        /// <param name="levels">レベル[dBm]</param>
        public unsafe WrapTraceData(double startWavelength, double stopWavelength, double[] levels)
        {
            traceData = (CTraceData*)NativeMethods.@new((uint)sizeof(CTraceData));
            traceData->PointCount = levels.Length;
            traceData->StartWavelength = startWavelength;
            // Equal spacing is assumed from first to last, e.g. 1550 to 1551 with 11 levels gives
            // 0.1 nm; a finite step needs at least two levels.
            traceData->Step = (stopWavelength - startWavelength) / (levels.Length - 1);
            traceData->Level = (double*)NativeMethods.@new((uint)(sizeof(double) * levels.Length));
            // The levels are copied, so later changes to the managed array do not reach the trace.
            levels.CopyTo(new Span<double>(traceData->Level, levels.Length));
        }

        /// <summary>
        /// トレースデータのポインタ取得
        /// </summary>
        internal unsafe CTraceData* GetTraceData()
        {
            return traceData;
        }

        /// <summary>
        /// トレースデータの解放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                unsafe
                {
                    // The null check and reset make repeated Dispose calls do nothing.
                    if (traceData != null)
                    {
                        // Level is freed first because its pointer is read from the structure.
                        NativeMethods.delete(traceData->Level);
                        NativeMethods.delete(traceData);
                    }
                    traceData = null;
                }
            }
        }

        /// <summary>IDisposableの実装</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
