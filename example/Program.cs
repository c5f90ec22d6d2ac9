// 例: トレースファイル(1行1点 "波長nm,レベルdBm"、等間隔)を FPLD・LED・WDM 解析し、最大チャネルのパワー積分を求める
// dotnet run --project example -- example/sample.csv
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using OSACoreWrapper;

// ResAcc.txt is looked up beside the assembly that defines OsaUtility, not in the working
// directory. LoadResAcc returns false when the file is missing or holds no positive number, so the
// run stops with exit code 1 before any power sum divides by that value.
string resAcc = Path.Combine(Path.GetDirectoryName(typeof(OsaUtility).Assembly.Location), "ResAcc.txt");
if (!OsaUtility.LoadResAcc(resAcc))
{
    Console.WriteLine($"ResAcc could not be loaded from {resAcc}");
    return 1;
}

// Blank lines are dropped and each remaining line is split on commas, so p[0] is the wavelength
// text and p[1] the level text. Of the wavelengths, only the first and last are used.
string[][] points = File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0).Select(line => line.Split(',')).ToArray();
// Invariant culture makes '.' the decimal separator whatever the machine locale.
double Value(string text) => double.Parse(text, CultureInfo.InvariantCulture);
// Index of the last point, used as the inclusive end of every analysis range below.
int end = points.Length - 1;
using var trace = new WrapTraceData(Value(points[0][0]), Value(points[end][0]), points.Select(p => Value(p[1])).ToArray());
Console.WriteLine($"{points.Length} points, {points[0][0]}..{points[end][0]} nm, ResAcc {File.ReadAllText(resAcc).Trim()} nm");

using (var fpld = new WrapFPLD())
{
    Console.WriteLine("FP-LD");
    if (fpld.Execute(trace, 0, end))
    {
        Console.WriteLine($"  peak {fpld.GetPeakLevel():F3} dBm at point {fpld.GetPeakWavelengthPoint()}");
        Console.WriteLine($"  mean wavelength {fpld.GetMeanWavelength():F4} nm (point {fpld.GetMeanWavelengthPoint()})");
        Console.WriteLine($"  spectrum width {fpld.GetSpectrumWidth():F4} nm, {fpld.GetSpectrumWidthFreq():F4} THz, {fpld.GetSpectrumWidthWNum():F4} 1/cm (points {fpld.GetHalfWidthLeftPoint()}..{fpld.GetHalfWidthRightPoint()})");
        Console.WriteLine($"  modes {fpld.GetNumberOfMode()}, total power {fpld.GetTotalPower():F3} dBm");
    }
    else
    {
        Console.WriteLine("  Execute returned false");
    }
}

using (var led = new WrapLED())
{
    Console.WriteLine("LED");
    if (led.Execute(trace, 0, end))
    {
        Console.WriteLine($"  peak {led.GetPeakLevel():F3} dBm at point {led.GetPeakWavelengthPoint()}");
        Console.WriteLine($"  mean wavelength {led.GetMeanWavelength():F4} nm (point {led.GetMeanWavelengthPoint()})");
        Console.WriteLine($"  spectrum width {led.GetSpectrumWidth():F4} nm (points {led.GetHalfWidthLeftPoint()}..{led.GetHalfWidthRightPoint()})");
        Console.WriteLine($"  total power {led.GetTotalPower():F3} dBm");
    }
    else
    {
        Console.WriteLine("  Execute returned false");
    }
}

using (var wdm = new WrapWDM())
{
    Console.WriteLine("WDM");
    // Unlike the FP-LD and LED blocks, a WDM failure ends the run with exit code 1, because the
    // marker step needs channel results.
    if (!wdm.Execute(trace, 0, end))
    {
        Console.WriteLine("  Execute returned false");
        return 1;
    }
    string[] names = { "WAVELENGTH", "LEVEL", "OFFSET_WL", "OFFSET_LVL", "SPACING", "LVL_DIFF", "NOISE", "SNR" };
    int highest = 0;
    for (int ch = 0; ch < wdm.GetNumberOfModePeak(); ch++)
    {
        // The Select index is passed as the result id, so the label at position i is printed
        // beside result i.
        string values = string.Join(" ", names.Select((name, id) => $"{name} {wdm.GetWDMResult(ch, id):F4}"));
        Console.WriteLine($"  channel {ch}: {values} noise level {wdm.GetNoiseLv(ch):F3}");
        // The strict comparison keeps the earliest channel when two share the highest level.
        if (wdm.GetWDMResult(ch, WDM_RESULT_ID.LEVEL) > wdm.GetWDMResult(highest, WDM_RESULT_ID.LEVEL))
        {
            highest = ch;
        }
    }
    Console.WriteLine($"  slope {wdm.GetSlopeNM():F4} dB/nm, {wdm.GetSlopeTHz():F4} dB/THz; tilt {wdm.GetChanelTiltSlope():F4} dB/channel, intercept {wdm.GetChannelTiltIntercept():F3} dBm");

    using var marker = new WrapWDMAnalysisMarker();
    double markerWl = wdm.GetWDMResult(highest, WDM_RESULT_ID.WAVELENGTH);
    // The marker integrates over the whole integral range centred on the strongest channel's
    // wavelength; half that range is printed as the ± span.
    Console.WriteLine($"Power integral at channel {highest} ({markerWl:F4} nm ± {wdm.GetIntegralRange() / 2} nm): {marker.CalcPowerIntegral(trace, markerWl, wdm.GetIntegralRange()):F3} dBm");
}
return 0;
