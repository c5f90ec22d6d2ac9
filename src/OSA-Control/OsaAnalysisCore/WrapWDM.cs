using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    public enum WRAP_LANGU_TYPE
    {
        LANGU_ENGLISH,
        LANGU_CHINESE,
        LANGU_JAPANESE,
        LANGU_MAX
    }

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
        private unsafe CWdmParam* wdmParam = null;
		private unsafe CGridParam* gridParam = null;
		private unsafe CAnalysisCommon* analysisCommon = null;

        private unsafe CWdm* wdm = null;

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

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Execute(WrapTraceData traceData, int startPoint, int endPoint)
        {
            if (!OsaUtility.CheckResAccLoaded())
            {
                return false;
            }
            return (NativeMethods.CWdm_Execute(this.wdm, this.analysisCommon, traceData.GetTraceData(), this.wdmParam, startPoint, endPoint) == 0) ? false : true;
        }

        public unsafe int GetNumberOfModePeak()
        {
            return *(short*)((byte*)NativeMethods.CWdm_GetWork(this.wdm) + 4);
        }
        public unsafe double GetWDMResult(int modePeakNo, int id)
        {
            byte* work = (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 32;
            byte* peak = work + modePeakNo * 216;
            switch (id)
            {
                case 0:
                    return *(double*)(peak + 16);
                case 1:
                    return *(double*)(peak + 24);
                case 2:
                    return *(double*)(peak + 56);
                case 3:
                    return *(double*)(peak + 64);
                case 4:
                    return *(double*)(peak + 72);
                case 5:
                    return *(double*)(peak + 80);
                case 6:
                    return *(double*)(peak + 40);
                case 7:
                    return *(double*)(peak + 48);
                default:
                    return 0d;
            }
        }

        public unsafe int GetPeakPoint(int modePeakNo)
        {
            return *(int*)(modePeakNo * 216 + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 36);
        }

        public unsafe double GetNoiseLv(int modePeakNo)
        {
            return *(double*)(modePeakNo * 216 + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 64);
        }

        public unsafe double GetNoiseLvWavelength(int modePeakNo)
        {
            return *(double*)(modePeakNo * 216 + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 48);
        }

        public unsafe int GetFittingPointLeft(int modePeakNo)
        {
            return *(int*)(modePeakNo * 216 + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 188);
        }

        public unsafe int GetFittingPointRight(int modePeakNo)
        {
            return *(int*)(modePeakNo * 216 + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 184);
        }

        public unsafe double GetFittingWavelengthLeft(int modePeakNo)
        {
            int offset = modePeakNo * 216;
            double peakWl = *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 48);
            return peakWl - *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 152);
        }

        public unsafe double GetFittingWavelengthRight(int modePeakNo)
        {
            int offset = modePeakNo * 216;
            double peakWl = *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 48);
            return *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 144) + peakWl;
        }

        public unsafe double GetFittingLeftWavelengthOnTraceLeft(int modePeakNo)
        {
            return this.GetFittingWavelengthLeft(modePeakNo);
        }

        public unsafe double GetFittingLeftWavelengthOnTraceRight(int modePeakNo)
        {
            int offset = modePeakNo * 216;
            double peakWl = *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 48);
            return peakWl - *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 168);
        }

        public unsafe double GetFittingRightWavelengthOnTraceLeft(int modePeakNo)
        {
            int offset = modePeakNo * 216;
            double peakWl = *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 48);
            return *(double*)(offset + (byte*)NativeMethods.CWdm_GetWork(this.wdm) + 160) + peakWl;
        }

        public unsafe double GetFittingRightWavelengthOnTraceRight(int modePeakNo)
        {
            return this.GetFittingWavelengthRight(modePeakNo);
        }

        public unsafe double GetSlopeNM()
        {
            return *(double*)((byte*)NativeMethods.CWdm_GetWork(this.wdm) + 221648);
        }

        public unsafe double GetSlopeTHz()
        {
            return *(double*)((byte*)NativeMethods.CWdm_GetWork(this.wdm) + 221656);
        }

        public unsafe double GetChanelTiltSlope()
        {
            return *(double*)((byte*)NativeMethods.CWdm_GetWork(this.wdm) + 221672);
        }

        public unsafe double GetChannelTiltIntercept()
        {
            return *(double*)((byte*)NativeMethods.CWdm_GetWork(this.wdm) + 221664);
        }

        public unsafe double GetThreshLevel()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 24));
        }

        public unsafe double GetModeDiff()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 64));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetDisplayMaskFlag()
        {
            return NativeMethods.CFlag_GetStatus((CFlag*)((byte*)this.wdmParam + 144)) != 0;
        }

        public unsafe double GetDisplayMask()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 104));
        }

        public unsafe int GetNoiseAlgo()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 148));
        }

        public unsafe double GetNoiseArea()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 168));
        }
        public unsafe double GetMaskArea()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 208));
        }

        public unsafe int GetfittingAlgo()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 156));
        }

        public unsafe double GetNoiseBandWidth()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 248));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetDualTraceFrag()
        {
            return NativeMethods.CFlag_GetStatus((CFlag*)((byte*)this.wdmParam + 288)) != 0;
        }
        public unsafe int GetDisplayType()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 292));
        }

        public unsafe int GetChannelRelation()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 300));
        }

        public unsafe int GetRefChannelMode()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 308));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetOutputSlopeFlag()
        {
            return NativeMethods.CFlag_GetStatus((CFlag*)((byte*)this.wdmParam + 332)) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetPointDisplayFlag()
        {
            return NativeMethods.CFlag_GetStatus((CFlag*)((byte*)this.wdmParam + 336)) != 0;
        }

        public unsafe int GetSignalPowerType()
        {
            return NativeMethods.CShortParam_GetShort((CShortParam*)((byte*)this.wdmParam + 340));
        }

        public unsafe double GetIntegralRange()
        {
            return NativeMethods.CDoubleParam_GetDouble((CDoubleParam*)((byte*)this.wdmParam + 352));
        }

        public unsafe void SetThreshLevel(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 24), 0, param, 1);
        }
        public unsafe void SetModeDiff(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 64), 2, param, 0);
        }

        public unsafe void SetDisplayMaskFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus((CFlag*)((byte*)this.wdmParam + 144), (short)(param ? 1 : 0));
        }

        public unsafe void SetDisplayMask(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 104), 0, param, 1);
        }

        public unsafe void SetNoiseAlgo(int algo)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 148), 0, algo);
        }
        public unsafe void SetNoiseArea(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 168), 0, param, 1);
        }

        public unsafe void SetMaskArea(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 208), 0, param, 1);
        }

        public unsafe void SetfittingAlgo(int algo)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 156), 0, algo);
        }

        public unsafe void SetNoiseBandWidth(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 248), 0, param, 1);
        }

        public unsafe void SetDualTraceFrag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus((CFlag*)((byte*)this.wdmParam + 288), (short)(param ? 1 : 0));
        }
        public unsafe void SetDisplayType(int type)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 292), 0, type);
        }

        public unsafe void SetChannelRelation(int type)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 300), 0, type);
        }

        public unsafe void SetRefChannelMode(int mode)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 308), 0, mode);
        }
        public unsafe void SetRefChannel(int channel)
        {
            NativeMethods.CLongParam_SetLong((CLongParam*)((byte*)this.wdmParam + 316), 0, channel);
        }
        public unsafe void SetOutputSlopeFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus((CFlag*)((byte*)this.wdmParam + 332), (short)(param ? 1 : 0));
        }

        public unsafe void SetPointDisplayFlag([MarshalAs(UnmanagedType.U1)] bool param)
        {
            NativeMethods.CFlag_SetStatus((CFlag*)((byte*)this.wdmParam + 336), (short)(param ? 1 : 0));
        }

        public unsafe void SetSignalPowerType(int type)
        {
            NativeMethods.CShortParam_SetShort((CShortParam*)((byte*)this.wdmParam + 340), 0, type);
        }

        public unsafe void SetIntegralRange(double param)
        {
            NativeMethods.CDoubleParam_SetDouble((CDoubleParam*)((byte*)this.wdmParam + 352), 0, param, 1);
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        #region Implementation of IDisposable
        public void Dispose()
        {
            this.Dispose(true /* disposing */);
            GC.SuppressFinalize(this);

        }
        #endregion

    }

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
        public unsafe WrapWDMAnalysisMarker()
        {
            CAdvancedMarker* advancedMarker;
            CAdvancedMarker* memory = (CAdvancedMarker*)NativeMethods.@new(12u);
            bool flag = false;
            try
            {
                if (memory != null)
                {
                    advancedMarker = NativeMethods.CAdvancedMarker_Construct(memory);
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
                if (!flag)
                {
                    NativeMethods.delete(memory);
                }
            }
            this.advancedMarker = advancedMarker;
        }

        public unsafe double CalcPowerIntegral(WrapTraceData traceData, double markerWl, double integralRange)
        {
            return NativeMethods.CAdvancedMarker_CalcPowerIntegral(this.advancedMarker, traceData.GetTraceData(), markerWl, integralRange);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
        }

        #region Implementation of IDisposable
        public void Dispose()
        {
            this.Dispose(true /* disposing */);
            GC.SuppressFinalize(this);

        }
        #endregion

    }
}
