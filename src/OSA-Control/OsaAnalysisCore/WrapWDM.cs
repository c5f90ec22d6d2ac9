/*
 * Wraps native WDM analysis objects in managed classes. WrapWDM builds its native parameter, grid,
 * common and WDM work objects in its constructor, and forwards each parameter get and set to the
 * native parameter block. Execute runs the analysis over a point range of a trace, and the result
 * getters then read channel and slope values from the native work area that the last run filled.
 * WrapWDMAnalysisMarker owns one native advanced marker, used to integrate power around a
 * wavelength. In both classes, native memory is freed only when the public Dispose is called.
 */
using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>
    /// Values run 0 to 3 in declaration order, so LANGU_MAX equals the number of languages listed
    /// before it.
    /// </summary>
    public enum WRAP_LANGU_TYPE
    {
        LANGU_ENGLISH,
        LANGU_CHINESE,
        LANGU_JAPANESE,
        LANGU_MAX
    }

    /// <summary>
    /// MSG_LINE_MAX is 4, one past the last real line index.
    /// </summary>
    public enum WRAP_MSG_LINE
    {
        MSG_LINE0,
        MSG_LINE1,
        MSG_LINE2,
        MSG_LINE3,
        MSG_LINE_MAX,
    }

    public enum XUnit
    {
        XUnit_WL,
        XUnit_FREQ,
        XUnit_WNUM,
    }

    public enum AirType
    {
        AIR,
        VACUUM,
    }

    public class WrapWDM : IDisposable
    {
        /// <summary>
        /// Parameter block passed to every Execute call, and read and written field by field by the
        /// getters and setters below.
        /// </summary>
        private unsafe CWdmParam* wdmParam = null;
		private unsafe CGridParam* gridParam = null;
		/// <summary>
		/// Shared native state handed to CWdm_Execute together with the WDM object.
		/// </summary>
		private unsafe CAnalysisCommon* analysisCommon = null;

        /// <summary>
        /// Owns the native work area that ChannelCount, the per-channel results and the slope
        /// values are read from.
        /// </summary>
        private unsafe CWdm* wdm = null;

        /// <summary>
        /// Each object is destroyed with its native destructor and then its memory is deleted,
        /// mirroring the allocate-then-construct steps in the constructor. Nulling each pointer
        /// afterwards makes a second call do nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (this.wdmParam != null)
            {
                NativeMethods.CWdmParam_Destroy(this.wdmParam);
                NativeMethods.delete(this.wdmParam);
            }
            this.wdmParam = null;

            if (this.gridParam != null)
            {
                NativeMethods.CGridParam_Destroy(this.gridParam);
                NativeMethods.delete(this.gridParam);
            }
            this.gridParam = null;

            if (this.analysisCommon != null)
            {
                NativeMethods.CAnalysisCommon_Destroy(this.analysisCommon);
                NativeMethods.delete(this.analysisCommon);
            }
            this.analysisCommon = null;

            if (this.wdm != null)
            {
                NativeMethods.CWdm_Destroy(this.wdm);
                NativeMethods.delete(this.wdm);
            }
            this.wdm = null;
        }

        public unsafe WrapWDM()
        {
            this.wdmParam = NativeMethods.CWdmParam_Construct((CWdmParam*)NativeMethods.@new((uint)sizeof(CWdmParam)));
            this.gridParam = NativeMethods.CGridParam_Construct((CGridParam*)NativeMethods.@new((uint)sizeof(CGridParam)));
            this.analysisCommon = NativeMethods.CAnalysisCommon_Construct((CAnalysisCommon*)NativeMethods.@new((uint)sizeof(CAnalysisCommon)));
            this.wdm = NativeMethods.CWdm_Construct((CWdm*)NativeMethods.@new((uint)sizeof(CWdm)));
        }

        /// <summary>
        /// Returns false without touching the native code when OsaUtility reports the resources are
        /// not loaded. Otherwise a nonzero native result maps to true. startPoint and endPoint are
        /// passed through unchanged, and all result getters reflect only the most recent successful
        /// run.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Execute(WrapTraceData traceData, int startPoint, int endPoint)
        {
            if (!OsaUtility.CheckResAccLoaded())
            {
                return false;
            }
            return (NativeMethods.CWdm_Execute(this.wdm, this.analysisCommon, traceData.GetTraceData(), this.wdmParam, startPoint, endPoint) == 0) ? false : true;
        }

        /// <summary>
        /// Valid channel indices for the per-channel getters below are 0 to this count minus one.
        /// </summary>
        public unsafe int GetNumberOfModePeak()
        {
            return NativeMethods.CWdm_GetWork(this.wdm)->ChannelCount;
        }
        /// <summary>
        /// id picks one field of the channel: 0 wavelength, 1 level, 2 offset wavelength, 3 offset
        /// level, 4 spacing, 5 level difference, 6 noise, 7 SNR. Any other id returns 0, so
        /// GetWDMResult(n, 9) gives 0d rather than an error. modePeakNo is not range-checked here.
        /// </summary>
        public unsafe double GetWDMResult(int modePeakNo, int id)
        {
            // Channel is the first element of the work struct's channel block. Taking its address
            // and indexing treats the channels as a contiguous array.
            CWdmChannel* peak = &(&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo];
            switch (id)
            {
                case 0:
                    return peak->Wavelength;
                case 1:
                    return peak->Level;
                case 2:
                    return peak->OffsetWavelength;
                case 3:
                    return peak->OffsetLevel;
                case 4:
                    return peak->Spacing;
                case 5:
                    return peak->LevelDiff;
                case 6:
                    return peak->Noise;
                case 7:
                    return peak->Snr;
                default:
                    return 0d;
            }
        }

        /// <summary>
        /// Point index of the channel's peak within the trace data.
        /// </summary>
        public unsafe int GetPeakPoint(int modePeakNo)
        {
            return (&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo].PeakPoint;
        }

        public unsafe double GetNoiseLv(int modePeakNo)
        {
            return (&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo].NoiseLevel;
        }

        /// <summary>
        /// Returns the channel's Wavelength field, the same value GetWDMResult gives for id 0.
        /// </summary>
        public unsafe double GetNoiseLvWavelength(int modePeakNo)
        {
            return (&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo].Wavelength;
        }

        /// <summary>
        /// Trace point index where fitting starts on the left of this channel.
        /// </summary>
        public unsafe int GetFittingPointLeft(int modePeakNo)
        {
            return (&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo].LeftFittingPoint;
        }

        public unsafe int GetFittingPointRight(int modePeakNo)
        {
            return (&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo].RightFittingPoint;
        }

        /// <summary>
        /// Left fitting edge is the peak wavelength minus LeftFittingWidth. For example, 1550.0 -
        /// 0.2 gives 1549.8.
        /// </summary>
        public unsafe double GetFittingWavelengthLeft(int modePeakNo)
        {
            CWdmChannel* peak = &(&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo];
            return peak->Wavelength - peak->LeftFittingWidth;
        }

        /// <summary>
        /// Right fitting edge is the peak wavelength plus RightFittingWidth. For example, 1550.0 +
        /// 0.2 gives 1550.2.
        /// </summary>
        public unsafe double GetFittingWavelengthRight(int modePeakNo)
        {
            CWdmChannel* peak = &(&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo];
            return peak->RightFittingWidth + peak->Wavelength;
        }

        /// <summary>
        /// Outer edge of the left fitting region, identical to GetFittingWavelengthLeft.
        /// </summary>
        public unsafe double GetFittingLeftWavelengthOnTraceLeft(int modePeakNo)
        {
            return this.GetFittingWavelengthLeft(modePeakNo);
        }

        /// <summary>
        /// Inner edge of the left fitting region, nearer the peak: Wavelength - LeftInnerWidth.
        /// With 1550.0 and 0.05 this gives 1549.95, so the left region spans 1549.8 to 1549.95 in
        /// the earlier example.
        /// </summary>
        public unsafe double GetFittingLeftWavelengthOnTraceRight(int modePeakNo)
        {
            CWdmChannel* peak = &(&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo];
            return peak->Wavelength - peak->LeftInnerWidth;
        }

        /// <summary>
        /// Inner edge of the right fitting region: Wavelength + RightInnerWidth. For example,
        /// 1550.0 + 0.05 gives 1550.05.
        /// </summary>
        public unsafe double GetFittingRightWavelengthOnTraceLeft(int modePeakNo)
        {
            CWdmChannel* peak = &(&NativeMethods.CWdm_GetWork(this.wdm)->Channel)[modePeakNo];
            return peak->RightInnerWidth + peak->Wavelength;
        }

        /// <summary>
        /// Outer edge of the right fitting region, identical to GetFittingWavelengthRight.
        /// </summary>
        public unsafe double GetFittingRightWavelengthOnTraceRight(int modePeakNo)
        {
            return this.GetFittingWavelengthRight(modePeakNo);
        }

        /// <summary>
        /// Slope values are whole-trace results from the work area, not per channel.
        /// </summary>
        public unsafe double GetSlopeNM()
        {
            return NativeMethods.CWdm_GetWork(this.wdm)->SlopeNM;
        }

        public unsafe double GetSlopeTHz()
        {
            return NativeMethods.CWdm_GetWork(this.wdm)->SlopeTHz;
        }

        public unsafe double GetChanelTiltSlope()
        {
            return NativeMethods.CWdm_GetWork(this.wdm)->TiltSlope;
        }

        public unsafe double GetChannelTiltIntercept()
        {
            return NativeMethods.CWdm_GetWork(this.wdm)->TiltIntercept;
        }

        /// <summary>
        /// Parameter getters read through the native accessor for each parameter type rather than a
        /// raw field, so they return what the native setter stored.
        /// </summary>
        public unsafe double GetThreshLevel()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->ThreshLevel);
        }

        public unsafe double GetModeDiff()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->ModeDiff);
        }

        /// <summary>
        /// A native status of any nonzero value reads as true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetDisplayMaskFlag()
        {
            return NativeMethods.CFlag_GetStatus(&this.wdmParam->DisplayMaskFlag) != 0;
        }

        public unsafe double GetDisplayMask()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->DisplayMask);
        }

        public unsafe int GetNoiseAlgo()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->NoiseAlgo);
        }

        public unsafe double GetNoiseArea()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->NoiseArea);
        }
        public unsafe double GetMaskArea()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->MaskArea);
        }

        public unsafe int GetfittingAlgo()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->FittingAlgo);
        }

        public unsafe double GetNoiseBandWidth()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->NoiseBandWidth);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetDualTraceFrag()
        {
            return NativeMethods.CFlag_GetStatus(&this.wdmParam->DualTraceFlag) != 0;
        }
        public unsafe int GetDisplayType()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->DisplayType);
        }

        public unsafe int GetChannelRelation()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->ChannelRelation);
        }

        public unsafe int GetRefChannelMode()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->RefChannelMode);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetOutputSlopeFlag()
        {
            return NativeMethods.CFlag_GetStatus(&this.wdmParam->OutputSlopeFlag) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetPointDisplayFlag()
        {
            return NativeMethods.CFlag_GetStatus(&this.wdmParam->PointDisplayFlag) != 0;
        }

        public unsafe int GetSignalPowerType()
        {
            return NativeMethods.CShortParam_GetShort(&this.wdmParam->SignalPowerType);
        }

        public unsafe double GetIntegralRange()
        {
            return NativeMethods.CDoubleParam_GetDouble(&this.wdmParam->IntegralRange);
        }

        /// <summary>
        /// Double setters pass the value between two extra arguments. Most use 0 and 1.
        /// </summary>
        public unsafe void SetThreshLevel(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->ThreshLevel, 0, param, 1);
        }
        /// <summary>
        /// Unlike the other double setters, ModeDiff is written with 2 and 0 around the value
        /// instead of 0 and 1.
        /// </summary>
        public unsafe void SetModeDiff(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->ModeDiff, 2, param, 0);
        }

        /// <summary>
        /// The bool is stored as a short, 1 or 0, which GetDisplayMaskFlag turns back into a bool
        /// by testing for nonzero.
        /// </summary>
        public unsafe void SetDisplayMaskFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus(&this.wdmParam->DisplayMaskFlag, (short)(param ? 1 : 0));
        }

        public unsafe void SetDisplayMask(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->DisplayMask, 0, param, 1);
        }

        /// <summary>
        /// The int is handed straight to the short parameter setter, and GetNoiseAlgo returns the
        /// short widened back to int.
        /// </summary>
        public unsafe void SetNoiseAlgo(int algo)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->NoiseAlgo, 0, algo);
        }
        public unsafe void SetNoiseArea(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->NoiseArea, 0, param, 1);
        }

        public unsafe void SetMaskArea(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->MaskArea, 0, param, 1);
        }

        public unsafe void SetfittingAlgo(int algo)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->FittingAlgo, 0, algo);
        }

        public unsafe void SetNoiseBandWidth(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->NoiseBandWidth, 0, param, 1);
        }

        public unsafe void SetDualTraceFrag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus(&this.wdmParam->DualTraceFlag, (short)(param ? 1 : 0));
        }
        public unsafe void SetDisplayType(int type)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->DisplayType, 0, type);
        }

        public unsafe void SetChannelRelation(int type)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->ChannelRelation, 0, type);
        }

        public unsafe void SetRefChannelMode(int mode)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->RefChannelMode, 0, mode);
        }
        /// <summary>
        /// RefChannel is a long parameter and has no matching getter in this class.
        /// </summary>
        public unsafe void SetRefChannel(int channel)
        {
            NativeMethods.CLongParam_SetLong(&this.wdmParam->RefChannel, 0, channel);
        }
        public unsafe void SetOutputSlopeFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus(&this.wdmParam->OutputSlopeFlag, (short)(param ? 1 : 0));
        }

        public unsafe void SetPointDisplayFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus(&this.wdmParam->PointDisplayFlag, (short)(param ? 1 : 0));
        }

        public unsafe void SetSignalPowerType(int type)
        {
            NativeMethods.CShortParam_SetShort(&this.wdmParam->SignalPowerType, 0, type);
        }

        public unsafe void SetIntegralRange(double param)
        {
            NativeMethods.CDoubleParam_SetDouble(&this.wdmParam->IntegralRange, 0, param, 1);
        }
        /// <summary>
        /// With disposing false nothing is released, so the native objects are freed only through
        /// the public Dispose.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Releases all native objects, then tells the GC to skip finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true /* disposing */);
            GC.SuppressFinalize(this);

        }
        #endregion

    }

    /// <summary>
    /// Holds a single native advanced marker for power integration. Like WrapWDM, it frees that
    /// marker only through Dispose.
    /// </summary>
    public class WrapWDMAnalysisMarker : IDisposable
    {
        private unsafe CAdvancedMarker* advancedMarker = null;

        private unsafe void ReleaseNative()
        {
            if (this.advancedMarker != null)
            {
                NativeMethods.CAdvancedMarker_Destroy(this.advancedMarker);
                NativeMethods.delete(this.advancedMarker);
            }
            this.advancedMarker = null;
        }
        /// <summary>
        /// Allocates a raw native block, then constructs the marker in it. The flag records whether
        /// construction finished, so a throwing constructor does not leak the block.
        /// </summary>
        public unsafe WrapWDMAnalysisMarker()
        {
            CAdvancedMarker* advancedMarker;
            CAdvancedMarker* num = (CAdvancedMarker*)NativeMethods.@new(12u);
            bool flag = false;
            try
            {
                // If allocation returns null, the marker pointer stays null and no constructor
                // runs.
                if (num != null)
                {
                    advancedMarker = NativeMethods.CAdvancedMarker_Construct(num);
                    flag = true;
                }
                else
                {
                    advancedMarker = null;
                    flag = true;
                }
            }
            finally
            {
                // flag is still false only when CAdvancedMarker_Construct threw, so the raw block
                // from @new is deleted here before the exception continues.
                if (!flag)
                {
                    NativeMethods.delete((void*)num);
                }
            }
            this.advancedMarker = advancedMarker;
        }

        /// <summary>
        /// Passes the trace's native data, the marker wavelength and the integration range to the
        /// native marker, and returns its result unchanged.
        /// </summary>
        public unsafe double CalcPowerIntegral(WrapTraceData traceData, double markerWl, double integralRange)
        {
            return NativeMethods.CAdvancedMarker_CalcPowerIntegral(this.advancedMarker, traceData.GetTraceData(), markerWl, integralRange);
        }

        /// <summary>
        /// With disposing false nothing is freed, matching WrapWDM.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        #region Implementation of IDisposable
        /// <summary>
        /// Frees the native marker, then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true /* disposing */);
            GC.SuppressFinalize(this);

        }
        #endregion

    }
}
