/*
 * Value holders for analysis parameters, unmanaged allocation helpers and accessors; Module1
 * repeats the accessors under other names. Allocation uses zero-filled NativeMemory, so fresh
 * blocks start with zero values and null pointers. The short and long setters clamp into 0..Max,
 * so Max must be set before values are assigned.
 */
using System;
using System.Runtime.InteropServices;

namespace OSACoreWrapper
{
    /// <summary>double値パラメータ</summary>
    internal struct CDoubleParam
    {
        public double Value;
    }

    /// <summary>short値パラメータ(値と範囲0..Max)</summary>
    internal struct CShortParam
    {
        public short Value;
        /// <summary>
        /// Upper bound used by the setter; it stays 0 until an initialiser sets it.
        /// </summary>
        public short Max;
    }

    /// <summary>long値パラメータ(値と範囲0..Max)</summary>
    internal struct CLongParam
    {
        public int Value;
        public int Max;
    }

    /// <summary>フラグ(0/1)</summary>
    internal struct CFlag
    {
        public short Status;
    }

    /// <summary>
    /// 解析コアのグローバル関数(メモリ・パラメータ)
    /// </summary>
    internal static unsafe partial class NativeMethods
    {
        /// <summary>0クリアした領域の確保</summary>
        public static void* @new(uint size)
        {
            return NativeMemory.AllocZeroed(size);
        }

        /// <summary>@newで確保した領域の解放</summary>
        public static void delete(void* p)
        {
            // NativeMemory.Free does nothing for null, so a pointer that was never set can be
            // passed here.
            NativeMemory.Free(p);
        }

        public static double CDoubleParam_GetDouble(CDoubleParam* param)
        {
            return param->Value;
        }

        /// <summary>値の設定(reserved1/reserved2は受け取るのみ)</summary>
        public static void CDoubleParam_SetDouble(CDoubleParam* param, short reserved1, double value, short reserved2)
        {
            param->Value = value;
        }

        public static short CShortParam_GetShort(CShortParam* param)
        {
            return param->Value;
        }

        /// <summary>値の設定(範囲外は範囲内に丸める、reservedは受け取るのみ)</summary>
        public static void CShortParam_SetShort(CShortParam* param, short reserved, int value)
        {
            // With Max 3, 5 becomes 3 and -1 becomes 0; with Max still 0, every value becomes 0.
            param->Value = (short)Math.Clamp(value, 0, param->Max);
        }

        /// <summary>値の設定(範囲外は範囲内に丸める、reservedは受け取るのみ)</summary>
        public static void CLongParam_SetLong(CLongParam* param, short reserved, int value)
        {
            param->Value = Math.Clamp(value, 0, param->Max);
        }

        public static short CFlag_GetStatus(CFlag* flag)
        {
            return flag->Status;
        }

        public static void CFlag_SetStatus(CFlag* flag, short status)
        {
            // Any non-zero status is stored as 1.
            flag->Status = (short)((status == 0) ? 0 : 1);
        }
    }

    /// <summary>
    /// 解析コアのグローバル関数(旧名称: NativeMethodsへ転送)
    /// </summary>
    internal static unsafe partial class Module1
    {
        /// <summary>
        /// Each member forwards unchanged to its NativeMethods counterpart.
        /// </summary>
        public static void* @new(uint size) => NativeMethods.@new(size);
        public static void delete(void* p) => NativeMethods.delete(p);
        public static double CoreDoubleParaGet(CDoubleParam* param) => NativeMethods.CDoubleParam_GetDouble(param);
        public static void CoreDoubleParaSet(CDoubleParam* param, short reserved1, double value, short reserved2) => NativeMethods.CDoubleParam_SetDouble(param, reserved1, value, reserved2);
        public static short CoreShortParaGet(CShortParam* param) => NativeMethods.CShortParam_GetShort(param);
        public static void CoreShortParaSet(CShortParam* param, short reserved, int value) => NativeMethods.CShortParam_SetShort(param, reserved, value);
        public static short CoreFlagGet(CFlag* flag) => NativeMethods.CFlag_GetStatus(flag);
        public static void CoreFlagSet(CFlag* flag, short status) => NativeMethods.CFlag_SetStatus(flag, status);
    }
}
