/*
 * Eight integer IDs, 0 through 7, naming result kinds such as wavelength, level, offsets, spacing,
 * noise and SNR.
 */
#pragma warning disable CS1591



namespace OSACoreWrapper
{
    public class WDM_RESULT_ID
    {
        public const int WAVELENGTH  = 0;
        public const int LEVEL       = 1;
        public const int OFFSET_WL   = 2;
        public const int OFFSET_LVL  = 3;
        public const int SPACING     = 4;
        public const int LVL_DIFF    = 5;
        public const int NOISE       = 6;
        public const int SNR         = 7;
    }
}
#pragma warning restore CS1591
