/*
 * Wraps a natively allocated LED analysis engine, following the same structure as the FPLD wrapper
 * but with two settingItem values instead of three. The constructor allocates and initializes a
 * parameter block, a result block and a shared analysis block. Execute passes them to
 * CoreLedExecute, and the result getters read the block returned by CoreLedGetResult. Each
 * parameter accessor reads a switch field and uses its value as an index into an array of
 * parameter sets, so SetAnalysisAlgo fixes which slot the other setters and getters address.
 * Dispose terminates and deletes the three blocks and nulls the pointers.
 */
#pragma warning disable CS1591

using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>
    /// Only SPEC_WIDTH_ANALYSIS and MEAN_ANALYSIS are recognized. Any other settingItem, including
    /// the value 2, falls through every branch.
    /// </summary>
    public class WrapLED : IDisposable
    {
        /// <summary>PEAKL対象解析項目値を指定するのに使用：スペクトル半値全幅</summary>
        public const int SPEC_WIDTH_ANALYSIS    = 0;
        /// <summary>PEAKL対象解析項目値を指定するのに使用：平均値</summary>
        public const int MEAN_ANALYSIS          = 1;

        /// <summary>LEDパラメータ格納クラスのポインタ保持用</summary>
        private unsafe CLedParam*       m_ledParam = null ;
        /// <summary>LED解析結果格納クラスのポインタ保持用</summary>
        private unsafe CLed*            m_led = null ;
        /// <summary>LED解析共通部のポインタ保持用</summary>
        private unsafe CAnalysisCommon* m_analysisCommon = null;

        /// <summary>
        /// パラメータ(既定値)・解析結果・解析共通部の作成
        /// </summary>
        public unsafe WrapLED()
        {
            // Each block is sized to its struct, allocated with Module1.@new and passed to its
            // Initialize call; the field keeps the pointer that call returns. The order here is
            // parameters, results, then the shared block.
            m_ledParam = Module1.CoreLedParamInitialize( (CLedParam*)Module1.@new( (uint)sizeof(CLedParam) ) ) ;
            m_led = Module1.CoreLedInitialize( (CLed*)Module1.@new( (uint)sizeof(CLed) ) ) ;
            m_analysisCommon = Module1.CoreAnalysisCommonInitialize( (CAnalysisCommon*)Module1.@new( (uint)sizeof(CAnalysisCommon) ) ) ;
        }

        /// <summary>
        /// 解析実行
        /// </summary>
        /// <param name="traceData">解析対象</param>
        /// <param name="startPoint">解析開始ﾎﾟｲﾝﾄ</param>
        /// <param name="endPoint">解析終了ﾎﾟｲﾝﾄ</param>
        /// <returns>実行結果</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Execute(WrapTraceData traceData, int startPoint, int endPoint)
        {
            // If OsaUtility.CheckResAccLoaded is false, the core is not called and false is
            // returned. Otherwise a core status of 0 maps to false and any other value to true.
            if( !OsaUtility.CheckResAccLoaded() ){
                return false ;
            }
            return (Module1.CoreLedExecute(m_led, m_analysisCommon, traceData.GetTraceData(), m_ledParam, startPoint, endPoint)==0)?false:true;
        }

        /// <summary>
        /// 平均値(波長 ﾎﾟｲﾝﾄ単位)取得
        /// </summary>
        /// <returns></returns>
        public unsafe int GetMeanWavelengthPoint()
        {
            // Each getter fetches the result pointer through CoreLedGetResult on m_led, so values
            // are those of the last core run.
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // The (int) cast narrows the stored point; if the field is floating-point, the
            // fraction is dropped toward zero.
            return (int)tmp->MeanWLPoint;
        }

        /// <summary>
        /// 平均値(波長)取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetMeanWavelength()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // Mean wavelength as stored, with no conversion.
            return tmp->MeanWavelength;
        }

        /// <summary>
        /// スペクトルﾜｲﾄﾞ取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetSpectrumWidth()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // Only a wavelength width is exposed for LED; there are no frequency or wave-number
            // width getters.
            return tmp->SpectrumWidthWL;
        }

        /// <summary>
        /// PEAK位置(ﾎﾟｲﾝﾄ単位)取得
        /// </summary>
        /// <returns></returns>
        public unsafe int GetPeakWavelengthPoint()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // Peak position in points, cast to int.
            return (int)tmp->PeakLevelWLPoint;
        }

        /// <summary>
        /// PEAKレベル取得
        /// </summary>
        /// <returns></returns>
        public unsafe double GetPeakLevel()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // Peak level as stored.
            return tmp->PeakLevel;
        }

        /// <summary>
        /// Total Power 取得取得
        /// </summary>
        /// <returns>入力光全パワー</returns>
        public unsafe double GetTotalPower()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // The offset from SetTotalPowerOffset is not added here; it is only a parameter given
            // to the core.
            return tmp->TotalPower;
        }

        /// <summary>
        /// 半値幅左端位置取得
        /// </summary>
        /// <returns> 半値幅左端位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthLeftPoint()
        {
            // Left edge of the half-width span, in points.
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;

            return (int)(tmp->HalfLWLPoint);
        }

        /// <summary>
        /// 半値幅中心位置取得
        /// </summary>
        /// <returns> 半値幅中心位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthCenterPoint()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // The center reuses MeanWLPoint, so it always equals GetMeanWavelengthPoint and is not
            // computed from the left and right edges.
            return (int)(tmp->MeanWLPoint);
        }

        /// <summary>
        /// 半値幅右端位置取得
        /// </summary>
        /// <returns> 半値幅右端位置(ﾎﾟｲﾝﾄ単位) </returns>
        public unsafe int GetHalfWidthRightPoint()
        {
            CLed* tmp = ((CLed*)Module1.CoreLedGetResult(m_led)) ;
            // Right edge of the half-width span, cast to int.
            return (int)(tmp->HalfRWLPoint);
        }

        /// <summary>
        /// 解析アルゴ設定
        /// </summary>
        /// <param name="algo">アルゴリズム</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetAnalysisAlgo(int algo, int settingItem)
        {
            // Only the two recognized items set a switch; any other settingItem leaves the
            // parameters unchanged.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                // The new AnalysisAlgoSw value selects which SpecWidthLimit entry later
                // SPEC_WIDTH_ANALYSIS accessors use.
                Module1.CoreShortParaSet( &m_ledParam->AnalysisAlgoSw, 0, algo ) ;           // Spectrum Width Limit
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                // MeanWLThreshSet selects the MeanWLThresh entry for MEAN_ANALYSIS.
                Module1.CoreShortParaSet( &m_ledParam->MeanWLThreshSet, 0, algo ) ;          // Mean Wavelength Threshold Set
            }
        }

        /// <summary>
        /// Threshold＃１設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetThresh1(double param, int settingItem)
        {
            // Writes only into the slot chosen by the current switch. For example, with
            // MeanWLThreshSet at 2, MEAN_ANALYSIS updates MeanWLThresh[2].Threshold1 and leaves
            // the other entries unchanged.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                // (&m_ledParam->SpecWidthLimit)[swAlgoSw] treats the field as the start of a
                // contiguous array and steps swAlgoSw elements forward before addressing
                // Threshold1.
                Module1.CoreDoubleParaSet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].Threshold1, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].Threshold1, 0, param, 1);
            }
        }

        /// <summary>
        /// Threshold＃２設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetThresh2(double param, int settingItem)
        {
            // Same slot selection as SetThresh1, writing Threshold2.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].Threshold2, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].Threshold2, 0, param, 1);
            }
        }

        /// <summary>
        /// K-Value設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetKValue(double param, int settingItem)
        {
            // K is held per slot, selected by the current switch.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].K, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].K, 0, param, 1);
            }
        }

        /// <summary>
        /// Mode差設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetModeDiff(double param, int settingItem)
        {
            // ModeDiff is held per slot, selected by the current switch.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].ModeDiff, 0, param, 1);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                Module1.CoreDoubleParaSet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].ModeDiff, 0, param, 1);
            }
        }

        /// <summary>
        /// Mode Fit設定
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <param name="settingItem">設定項目</param>
        public unsafe void SetModeFit([MarshalAs(UnmanagedType.U1)]bool param, int settingItem)
        {
            // Stores the bool as the short 1 or 0 in the selected slot's ModeFitFlag.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                Module1.CoreFlagSet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].ModeFitFlag, (param) ? (short)1 : (short)0);
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                Module1.CoreFlagSet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].ModeFitFlag, (param) ? (short)1 : (short)0);
            }
        }

        /// <summary>
        /// Total Power Offset設定
        /// </summary>
        /// <param name="param">Total Power Off set値</param>
        public unsafe void SetTotalPowerOffset(double param)
        {
            // The offset field here is OffsetOfTotalPower, a single value independent of
            // settingItem and switch.
            Module1.CoreDoubleParaSet( &m_ledParam->OffsetOfTotalPower, 0, param, 1);
        }

        /// <summary>
        /// 解析アルゴ取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>アルゴリズム</returns>
        public unsafe int GetAnalysisAlgo(int settingItem)
        {
            // The switch value is widened from short to int.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                return Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                return Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;
            }

            // -1 signals a settingItem other than the two constants.
            return -1 ; // 不正な値
        }

        /// <summary>
        /// Threshold＃１取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>しきい値</returns>
        public unsafe double GetThresh1(int settingItem)
        {
            // The value read depends on both the current switch and what was last written into
            // that slot.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].Threshold1 ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].Threshold1 ) ;
            }

            // 0.0 for an unknown settingItem is indistinguishable from a stored 0.0.
            return (double)0.0f ; // 不正な値
        }

        /// <summary>
        /// Threshold＃２取得
        /// </summary>
        /// <param name="settingItem">設定項目</param>
        /// <returns>しきい値</returns>
        public unsafe double GetThresh2(int settingItem)
        {
            // Same switch-indexed read as GetThresh1, returning Threshold2.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].Threshold2 ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].Threshold2 ) ;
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
            // Returns the K of the currently selected slot.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].K ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].K ) ;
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
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].ModeDiff ) ;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                return Module1.CoreDoubleParaGet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].ModeDiff ) ;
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
            // Returns the mode-fit flag of the currently selected slot.
            if(settingItem == SPEC_WIDTH_ANALYSIS)
            {
                short swAlgoSw = Module1.CoreShortParaGet( &m_ledParam->AnalysisAlgoSw ) ;

                // Any nonzero flag reads as true.
                return (Module1.CoreFlagGet( &(&m_ledParam->SpecWidthLimit)[swAlgoSw].ModeFitFlag ) == 0)?false:true;
            }
            else if(settingItem == MEAN_ANALYSIS)
            {
                short measureMeanSw = Module1.CoreShortParaGet( &m_ledParam->MeanWLThreshSet ) ;

                return (Module1.CoreFlagGet( &(&m_ledParam->MeanWLThresh)[measureMeanSw].ModeFitFlag ) == 0)?false:true;
            }
            // false for an unknown settingItem looks the same as a cleared flag.
            return false ; // 不正な値
        }

        /// <summary>
        /// Total Power Offset取得
        /// </summary>
        /// <returns>Total Power Offset設定値</returns>
        public unsafe double GetTotalPowerOffset()
        {
            // Reads back the single OffsetOfTotalPower field.
            return Module1.CoreDoubleParaGet( &m_ledParam->OffsetOfTotalPower ) ;
        }
        
        /// <summary>
        /// 解析結果・解析パラメータポインターの解放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Nothing is released unless disposing is true.
            if (disposing)
            {
                unsafe
                {
                    // Each block is terminated, then deleted, then nulled, which makes a repeated
                    // Dispose skip the calls. The order here is parameters, shared block, then
                    // results.
                    if (m_ledParam != null)
                    {
                        Module1.CoreLedParamTerminate(m_ledParam);
                        Module1.delete(m_ledParam);
                    }
                    m_ledParam = null;

                    if( m_analysisCommon != null )
                    {
                        Module1.CoreAnalysisCommonTerminate(m_analysisCommon);
                        Module1.delete(m_analysisCommon) ;
                    }
                    m_analysisCommon = null;

                    if (m_led != null)
                    {
                        Module1.CoreLedTerminate(m_led);
                        Module1.delete(m_led);
                    }
                    // All other methods dereference these pointers, so the object must not be used
                    // after Dispose.
                    m_led = null;
                }
            }
        }

        /// <summary>IDisposableの実装</summary>
        public void Dispose()
        {
            // Runs the releasing path and then suppresses finalization for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore CS1591
