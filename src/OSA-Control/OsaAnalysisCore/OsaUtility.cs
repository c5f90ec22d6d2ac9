/*
 * Holds the resolution value that power sums divide by, read from a text file holding one number.
 */
using System.Globalization;
using System.IO;

namespace OSACoreWrapper
{
    /// <summary>
    /// 解析共通ユーティリティ
    /// </summary>
    public static class OsaUtility
    {
        /// <summary>ResAcc(実分解能[nm])、未読込は0</summary>
        internal static double ResAcc = 0;

        /// <summary>
        /// ResAccの読込(実分解能[nm]の数値1つを書いたテキストファイル)
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>読み込めたか(読めなければ未読込に戻る)</returns>
        public static bool LoadResAcc(string fileName)
        {
            double value = 0;
            if (File.Exists(fileName))
            {
                // TryParse leaves value at 0 on failure, so an unreadable file counts as not
                // loaded.
                double.TryParse(File.ReadAllText(fileName), NumberStyles.Float, CultureInfo.InvariantCulture, out value);   // 読めなければ0
            }
            // Any earlier value is overwritten even when loading fails.
            ResAcc = value;
            return CheckResAccLoaded();
        }

        /// <summary>
        /// ResAcc読込済みか
        /// </summary>
        public static bool CheckResAccLoaded()
        {
            // Zero and negative values both count as not loaded.
            return ResAcc > 0;
        }
    }
}
