/*
 * Wraps a natively allocated FPLD analysis engine. The constructor obtains three unmanaged blocks:
 * a shared analysis area, a parameter block and a result block. Execute passes all three, plus a
 * trace and a point range, to CoreFpldExecute, and the result getters read fields of the block
 * returned by CoreFpldGetResult. The parameter accessors take a settingItem that picks a switch
 * field, and that switch's current value indexes an array of parameter sets, so SetAnalysisAlgo
 * must come before the thresholds, K value, mode difference or mode-fit flag meant for that switch
 * value. The three pointers are the only state, owned by the instance until Dispose releases them
 * and sets them to null.
 */
#pragma warning disable CS1591

using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>
    /// FPLD解析ラッパークラス
    /// </summary>
    public class WrapFPLD : IDisposable
    {
        /// <summary>PEAKL対象解析項目値を指定するのに使用：スペクトル半値全幅</summary>
        public const int SPEC_WIDTH_ANALYSIS    = 0;
        /// <summary>PEAKL対象解析項目値を指定するのに使用：平均値</summary>
        public const int MEAN_ANALYSIS          = 1;
        /// <summary>PEAKL対象解析項目値を指定するのに使用：なし(サービス専用高分解能)</summary>
        public const int MODE_NO_ANALYSIS       = 2;

        /// <summary>PEAKLファイル解析共通部のポインタ保持用</summary>
        private unsafe CAnalysisCommon* anaCommon = null ;
        /// <summary>PEAKLファイルパラメータ格納クラスのポインタ保持用</summary>
        private unsafe CFpldParam* fpldParam = null ;
        /// <summary>FPLD解析結果格納クラスのポインタ保持用</summary>
        private unsafe CFpld* fpld = null ;

        /// <summary>
        /// 解析共通部・パラメータ(既定値)・解析結果の作成
        /// </summary>
        public unsafe WrapFPLD()
        {
            // Each block is sized to its struct, allocated with Module1.@new and handed straight
            // to its Initialize call. The field keeps the pointer that Initialize returns.
            anaCommon = Module1.CoreAnalysisCommonInitialize( (CAnalysisCommon*)Module1.@new( (uint)sizeof(CAnalysisCommon) ) ) ;
            fpldParam = Module1.CoreFpldParamInitialize( (CFpldParam*)Module1.@new( (uint)sizeof(CFpldParam) ) ) ;
            fpld = Module1.CoreFpldInitialize( (CFpld*)Module1.@new( (uint)sizeof(CFpld) ) ) ;
        }

        /// <summary>
        /// 解析実行
        /// </summary>
        /// <param name="traceData">解析対象},</param>
        /// <param name="startPoint">解析開始ﾎﾟｲﾝﾄ</param>
        /// <param name="endPoint">解析終了ﾎﾟｲﾝﾄ</param>
        /// <returns>実行結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Execute(WrapTraceData traceData, int startPoint, int endPoint)
        {
            // When OsaUtility.CheckResAccLoaded reports false, the core is never called and false
            // is returned, so the result block keeps whatever the previous run or initialization
            // left. Otherwise the core's integer status is mapped so that 0 gives false and any
            // other value gives true.
            if( !OsaUtility.CheckResAccLoaded() ){
                return false ;
            }
            // 解析実行
            return (Module1.CoreFpldExecute( fpld, anaCommon, traceData.GetTraceData(), fpldParam, startPoint, endPoint)==0)?false:true;
        }

        /// <summary>
        /// PEAK位置(ﾎﾟｲﾝﾄ単位)取得
        /// </summary>
        /// <returns></returns>
        public unsafe int GetPeakWavelengthPoint()
        {
            // Every result getter fetches the result pointer afresh through CoreFpldGetResult on
            // the owned block. The values therefore reflect what the last core run stored, and
            // they belong to the caller's latest Execute only if that call returned true.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            // The (int) cast narrows the stored point position. If the field is floating-point,
            // the fraction is dropped toward zero, so 123.9 becomes 123.
            return (int)tmp->PeakLevelWLPoint;
        }

        /// <summary>
        /// PEAKレベル取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetPeakLevel()
        {
            // Level is returned exactly as stored, with no unit conversion in this wrapper.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->PeakLevel;
        }

        /// <summary>
        /// 平均値(波長 ﾎﾟｲﾝﾄ単位)取得
        /// </summary>
        /// <returns></returns>
        public unsafe int GetMeanWavelengthPoint()
        {
            // Reads the same MeanWLPoint field that GetHalfWidthCenterPoint returns, so the two
            // getters always agree.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return (int)tmp->MeanWLPoint;
        }


        /// <summary>
        /// 平均値(波長)取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetMeanWavelength()
        {
            // Mean wavelength as the core stored it; unlike the point getter, there is no cast.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->MeanWavelength;
        }

        /// <summary>
        /// スペクトルﾜｲﾄﾞ取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetSpectrumWidth()
        {
            // Wavelength width. The frequency and wave-number widths below read their own fields
            // and are not derived from this value here.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->SpectrumWidthWL;
        }

        /// <summary>
        /// スペクトルﾜｲﾄﾞ(周波数)取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetSpectrumWidthFreq()
        {
            // Frequency-domain width, read from a field separate from SpectrumWidthWL.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->SpectrumWidthFreq;
        }

        /// <summary>
        /// スペクトルﾜｲﾄﾞ(W数)取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetSpectrumWidthWNum()
        {
            // Wave-number width, again a separate field with no conversion in this wrapper.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->SpectrumWidthWNumber;
        }

        /// <summary>
        /// ﾓｰﾄﾞ本数取得
        /// </summary>
        /// <returns></returns>
        public unsafe int GetNumberOfMode()
        {
            // ModeCount is narrowed to int by the cast.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return (int)tmp->ModeCount;
        }

        /// <summary>
        /// Total Power 取得取得
        /// </summary>
        /// <returns>入力光全パワー</returns>
        public unsafe double GetTotalPower()
        {
            // Returned as stored. The offset from SetTotalPowerOffset is not added in this getter;
            // it only reaches the core as a parameter at Execute.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return tmp->TotalPower;
        }

        /// <summary>
        /// 半値幅左端位置取得
        /// </summary>
        /// <returns> 半値幅左端位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthLeftPoint()
        {
            // Left edge of the half-width span, in points.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;

            // Cast to int in the same way as the other point getters.
            return (int)(tmp->HalfLWLPoint);
        }

        /// <summary>
        /// 半値幅中心位置取得
        /// </summary>
        /// <returns> 半値幅中心位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthCenterPoint()
        {
            // The center comes from MeanWLPoint, not from the midpoint of the left and right
            // edges. For example, a left edge of 100 and a right edge of 140 need not give 120
            // here.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return (int)(tmp->MeanWLPoint);
        }

        /// <summary>
        /// 半値幅右端位置取得
        /// </summary>
        /// <returns> 半値幅右端位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthRightPoint()
        {
            // Right edge of the half-width span, in points, cast to int.
            CFpld* tmp = ((CFpld*)Module1.CoreFpldGetResult(fpld)) ;
            return (int)(tmp->HalfRWLPoint);
        }


        /// <summary>
        /// 解析アルゴ設定
        /// </summary>
        /// <param name="algo">アルゴリズム</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetAnalysisAlgo(int algo, int settingItem)
        {
            // settingItem chooses which switch in the parameter block receives algo. A value other
            // than the three constants matches no branch, and the call changes nothing.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                // Changing AnalysisAlgoSw also changes which SpecWidthLimit entry the later
                // threshold, K, mode-difference and mode-fit calls address for
                // SPEC_WIDTH_ANALYSIS.
                Module1.CoreShortParaSet( &fpldParam->AnalysisAlgoSw, 0, algo ) ;           // Spectrum Width Limit
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                // MeanWLThreshSet is the switch that indexes MeanWLThresh in the MEAN_ANALYSIS
                // accessors.
                Module1.CoreShortParaSet( &fpldParam->MeanWLThreshSet, 0, algo ) ;          // Mean Wavelength Threshold Set
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                // ModeNoAdjustment is the switch that indexes ModeNoThresh in the MODE_NO_ANALYSIS
                // accessors.
                Module1.CoreShortParaSet( &fpldParam->ModeNoAdjustment, 0, algo ) ;         // Mode No Adjustment for Hi Dispersive Probram (MODE_NO_ANALYSIS専用)
            }
        }

        /// <summary>
        /// Threshold＃１設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetThresh1(double param, int settingItem)
        {
            // Threshold1 is written only into the set selected by the current switch. For example,
            // with AnalysisAlgoSw at 1, SPEC_WIDTH_ANALYSIS updates SpecWidthLimit[1] and leaves
            // SpecWidthLimit[0] unchanged. An unknown settingItem writes nothing.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                // The switch is read back on each call, so the target slot follows the most recent
                // SetAnalysisAlgo.
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                // (&fpldParam->SpecWidthLimit)[swAlgoSw] treats the field as the first element of
                // a contiguous array and steps swAlgoSw elements forward before taking the address
                // of Threshold1.
                Module1.CoreDoubleParaSet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].Threshold1, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                // For MEAN_ANALYSIS the index comes from MeanWLThreshSet and the array is
                // MeanWLThresh.
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->MeanWLThresh)[measureMeanSw].Threshold1, 0, param, 1);
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                // For MODE_NO_ANALYSIS the index comes from ModeNoAdjustment and the array is
                // ModeNoThresh.
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->ModeNoThresh)[modeNoSw].Threshold1, 0, param, 1);
            }
        }

        /// <summary>
        /// Threshold＃２設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetThresh2(double param, int settingItem)
        {
            // Uses the same slot selection as SetThresh1 but writes Threshold2, so the two
            // thresholds of one slot are set independently.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].Threshold2, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->MeanWLThresh)[measureMeanSw].Threshold2, 0, param, 1);
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->ModeNoThresh)[modeNoSw].Threshold2, 0, param, 1);
            }
        }

        /// <summary>
        /// K-Value設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetKValue(double param, int settingItem)
        {
            // K is stored per slot, so one K value can be held for each switch value of each item.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].K, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->MeanWLThresh)[measureMeanSw].K, 0, param, 1);
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->ModeNoThresh)[modeNoSw].K, 0, param, 1);
            }
        }

        /// <summary>
        /// Mode差設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetModeDiff(double param, int settingItem)
        {
            // ModeDiff follows the same switch-indexed slot selection.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].ModeDiff, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->MeanWLThresh)[measureMeanSw].ModeDiff, 0, param, 1);
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                Module1.CoreDoubleParaSet( &(&fpldParam->ModeNoThresh)[modeNoSw].ModeDiff, 0, param, 1);
            }
        }

        /// <summary>
        /// Mode Fit設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetModeFit([MarshalAs(UnmanagedType.U1)]bool param, int settingItem)
        {
            // The mode-fit flag is also per slot, selected by the current switch value.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                // The bool is stored as the short 1 or 0 through CoreFlagSet.
                Module1.CoreFlagSet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].ModeFitFlag, (param) ? (short)1 : (short)0);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                Module1.CoreFlagSet( &(&fpldParam->MeanWLThresh)[measureMeanSw].ModeFitFlag, (param) ? (short)1 : (short)0);
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                Module1.CoreFlagSet( &(&fpldParam->ModeNoThresh)[modeNoSw].ModeFitFlag, (param) ? (short)1 : (short)0);
            }
        }

        /// <summary>
        /// Total Power Offset設定
        /// </summary>
        /// <param name="param">Total Power Off set値</param>
        public unsafe void SetTotalPowerOffset(double param)
        {
            // This is a single field with no settingItem and no switch, so it applies whichever
            // algorithm is selected.
            Module1.CoreDoubleParaSet( &fpldParam->TotalPowerOffset, 0, param, 1);
        }

        /// <summary>
        /// 解析アルゴ取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>アルゴリズム</returns>
        public unsafe int GetAnalysisAlgo(int settingItem)
        {
            // The switch value is returned widened from short to int.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                return Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                return Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                return Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;
            }

            // -1 marks a settingItem that matches none of the three constants.
            return -1 ; // 不正な値
        }

        /// <summary>
        /// Threshold＃１取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>しきい値</returns>
        public unsafe double GetThresh1(int settingItem)
        {
            // Reads from the slot picked by the current switch, so the result depends on the last
            // SetAnalysisAlgo as well as the last SetThresh1.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].Threshold1 ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->MeanWLThresh)[measureMeanSw].Threshold1 ) ;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->ModeNoThresh)[modeNoSw].Threshold1 ) ;
            }

            // A return of 0.0 for an unknown settingItem cannot be told apart from a stored
            // threshold of 0.0.
            return (double)0.0f ; // 不正な値
        }

        /// <summary>
        /// Threshold＃２取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>しきい値</returns>
        public unsafe double GetThresh2(int settingItem)
        {
            // Same switch-indexed lookup as GetThresh1, returning Threshold2.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].Threshold2 ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->MeanWLThresh)[measureMeanSw].Threshold2 ) ;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->ModeNoThresh)[modeNoSw].Threshold2 ) ;
            }

            return (double)0.0f ; // 不正な値
        }

        /// <summary>
        /// K-Value取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>K値</returns>
        public unsafe double GetKvalue(int settingItem)
        {
            // Returns the K of the slot selected by the switch for the chosen item.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].K ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->MeanWLThresh)[measureMeanSw].K ) ;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->ModeNoThresh)[modeNoSw].K ) ;
            }

            return (double)0.0f ; // 不正な値
        }

        /// <summary>
        /// Mode差分取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>モード差分</returns>
        public unsafe double GetModeDiff(int settingItem)
        {
            // Returns the ModeDiff of the currently selected slot.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].ModeDiff ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->MeanWLThresh)[measureMeanSw].ModeDiff ) ;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                return Module1.CoreDoubleParaGet( &(&fpldParam->ModeNoThresh)[modeNoSw].ModeDiff ) ;
            }

            return (double)0.0f ; // 不正な値
        }

        /// <summary>
        /// Mode Fit取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetModeFit(int settingItem)
        {
            // Returns the flag of the currently selected slot as a bool.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &fpldParam->AnalysisAlgoSw ) ;

                // Any nonzero flag reads as true, not only 1.
                return (Module1.CoreFlagGet( &(&fpldParam->SpecWidthLimit)[swAlgoSw].ModeFitFlag ) == 0)?false:true;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &fpldParam->MeanWLThreshSet ) ;

                return (Module1.CoreFlagGet( &(&fpldParam->MeanWLThresh)[measureMeanSw].ModeFitFlag ) == 0)?false:true;
            }
            else if(settingItem == MODE_NO_ANALYSIS)
            {
                short modeNoSw = Module1.CoreShortParaGet( &fpldParam->ModeNoAdjustment ) ;

                return (Module1.CoreFlagGet( &(&fpldParam->ModeNoThresh)[modeNoSw].ModeFitFlag ) == 0)?false:true;
            }

            // A false return for an unknown settingItem looks the same as a cleared flag.
            return false ; // 不正な値
        }

        /// <summary>
        /// Total Power Offset取得
        /// </summary>
        /// <returns>Total Power Offset設定値</returns>
        public unsafe double GetTotalPowerOffset()
        {
            // Reads the single offset field that SetTotalPowerOffset writes.
            return Module1.CoreDoubleParaGet( &fpldParam->TotalPowerOffset ) ;
        }
        
        /// <summary>
        /// 解析結果・解析パラメータポインターの解放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native blocks are released only when disposing is true; a call with false frees
            // nothing.
            if (disposing) {
                unsafe
                {
                    // For each block, Terminate runs before delete, and the field is nulled
                    // afterwards. A second Dispose therefore finds null pointers and skips both
                    // calls.
                    if (fpldParam != null)
                    {
                        Module1.CoreFpldParamTerminate(fpldParam);
                        // delete returns the memory that the constructor obtained with @new.
                        Module1.delete(fpldParam);
                    }
                    fpldParam = null;

                    if (fpld != null)
                    {
                        Module1.CoreFpldTerminate(fpld);
                        Module1.delete(fpld);
                    }
                    fpld = null;

                    // Here the shared analysis block is released last, after the parameter and
                    // result blocks.
                    if (anaCommon != null)
                    {
                        Module1.CoreAnalysisCommonTerminate(anaCommon);
                        Module1.delete(anaCommon);
                    }
                    // Every other method dereferences these pointers, so none of them may be
                    // called after Dispose.
                    anaCommon = null;
                }
            }
        }

        /// <summary>IDisposableの実装</summary>
        public void Dispose()
        {
            // Releases the native blocks through the disposing path, then tells the runtime to
            // skip finalization for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore CS1591
