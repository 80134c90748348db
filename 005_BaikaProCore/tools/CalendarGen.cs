/*
 * Build-time generator of the two calendar tables that LunarConverter embeds: one row per JST day
 * from 1900-01-01 to 2100-12-31 with its 旧暦 date, and the 24 solar terms of each year in JST.
 * BaikaPro.Core.csproj compiles this file as an inline MSBuild task and runs it before the build;
 * it is not part of the Core assembly. Astronomy: the Sun's apparent longitude from the main
 * VSOP87 terms of the Earth with nutation and aberration, new moons from the mean phase with the
 * main periodic and planetary terms (Meeus), and ΔT from the Espenak–Meeus polynomials.
 * 旧暦 rules: a month starts on the JST day of its new moon; the month holding 中気 N
 * (雨水 = 1 … 大寒 = 12) is month N, counted on from the 冬至 month (11), and a month holding no
 * 中気 is the leap month of the one before when a 冬至 year has 13 months. Deterministic:
 * invariant culture and "\n" line ends, so every machine writes the same bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public sealed class CalendarGen : Task
{
    /// <summary>出力先フォルダ（obj 配下）。</summary>
    [Required]
    public string OutputDirectory { get; set; } = "";

    private const double J2000 = 2451545.0;
    private const double Deg = Math.PI / 180.0;

    /// <summary>小寒(285°)から15°刻みの24節気名。暦年の順。</summary>
    private static readonly string[] TermNames =
    {
        "小寒", "大寒", "立春", "雨水", "啓蟄", "春分", "清明", "穀雨", "立夏", "小満", "芒種", "夏至",
        "小暑", "大暑", "立秋", "処暑", "白露", "秋分", "寒露", "霜降", "立冬", "小雪", "大雪", "冬至",
    };

    public override bool Execute()
    {
        Directory.CreateDirectory(OutputDirectory);
        var terms = new List<(int Year, int Index, double JdUt)>();
        for (var y = 1899; y <= 2101; y++)
            for (var i = 0; i < 24; i++)
                terms.Add((y, i, SolarTermUt(y, i)));
        WriteAtomically("solar_terms_24_jst_1900_2100.csv", TermsCsv(terms));
        WriteAtomically("lunar_calendar_jst.csv", LunarCsv(terms));
        Log.LogMessage(MessageImportance.Normal, "CalendarGen: 暦表を生成しました → " + OutputDirectory);
        return true;
    }

    private static string TermsCsv(List<(int Year, int Index, double JdUt)> terms)
    {
        var sb = new StringBuilder("year,name,datetime_jst,longitude\n");
        foreach (var t in terms)
        {
            var at = JstMinute(t.JdUt);
            // 1899 keeps only its December terms (大雪・冬至), so early January 1900 has a 節 before it.
            if (t.Year == 1899 ? at.Month != 12 : t.Year > 2100) continue;
            sb.Append(t.Year).Append(',').Append(TermNames[t.Index]).Append(',')
              .Append(at.ToString("yyyy/M/d H:mm", CultureInfo.InvariantCulture)).Append(',')
              .Append(((285 + 15 * t.Index) % 360).ToString(CultureInfo.InvariantCulture)).Append('\n');
        }
        return sb.ToString();
    }

    private static string LunarCsv(List<(int Year, int Index, double JdUt)> terms)
    {
        // 中気 (odd index) as JST day numbers, with a flag for 冬至 (index 23).
        var chuki = new List<(int Day, bool Toji)>();
        foreach (var t in terms)
            if (t.Index % 2 == 1) chuki.Add((JstDay(t.JdUt), t.Index == 23));

        // New moons from October 1899 to January 2102, as JST day numbers of month starts.
        var starts = new List<int>();
        for (var k = (int)Math.Floor((1899.75 - 2000) * 12.3685); k <= (int)Math.Ceiling((2102.1 - 2000) * 12.3685); k++)
        {
            var jde = NewMoonJde(k);
            starts.Add(JstDay(jde - DeltaT(jde) / 86400.0));
        }

        // Per month [start, next start): whether it holds a 中気, and whether that is 冬至.
        var months = starts.Count - 1;
        var hasChuki = new bool[months];
        var toji = new List<int>();
        for (int m = 0, c = 0; m < months; m++)
        {
            if (starts[m + 1] - starts[m] != 29 && starts[m + 1] - starts[m] != 30)
                throw new InvalidOperationException("朔望月の長さが不正です: " + DayText(starts[m]));
            while (c < chuki.Count && chuki[c].Day < starts[m]) c++;
            for (var i = c; i < chuki.Count && chuki[i].Day < starts[m + 1]; i++)
            {
                hasChuki[m] = true;
                if (chuki[i].Toji) toji.Add(m);
            }
        }

        // The month holding 冬至 is month 11 and the others follow in order, so month N holds 中気 N.
        // When 13 months lie between two 冬至 months, the first one holding no 中気 is the leap month
        // of the one before; a month without 中気 in a 12-month span is numbered like any other.
        var no = new int[months];
        var leap = new bool[months];
        for (var a = 0; a + 1 < toji.Count; a++)
        {
            int from = toji[a], to = toji[a + 1], leapAt = -1;
            if (to - from == 13)
                for (var m = from + 1; m < to && leapAt < 0; m++)
                    if (!hasChuki[m]) leapAt = m;
            no[from] = 11;
            for (var m = from + 1; m < to; m++)
            {
                leap[m] = m == leapAt;
                no[m] = leap[m] ? no[m - 1] : no[m - 1] % 12 + 1;
            }
        }

        var first = JstDay(Jd(1900, 1, 1));
        var last = JstDay(Jd(2100, 12, 31));
        var sb = new StringBuilder("date,lunar_year,lunar_month,lunar_day,is_leap\n");
        var year = 1899;
        for (var m = toji[0]; m < months && starts[m] <= last; m++)
        {
            if (no[m] == 1 && !leap[m]) year++;
            for (var d = Math.Max(starts[m], first); d < starts[m + 1] && d <= last; d++)
            {
                if (no[m] == 0) throw new InvalidOperationException("月番号が決まりません: " + DayText(d));
                sb.Append(DayText(d)).Append(',').Append(year).Append(',').Append(no[m]).Append(',')
                  .Append(d - starts[m] + 1).Append(',').Append(leap[m] ? "True" : "False").Append('\n');
            }
        }
        return sb.ToString();
    }

    private void WriteAtomically(string name, string text)
    {
        // A parallel build writing the same bytes may win the race; its file is kept.
        var path = Path.Combine(OutputDirectory, name);
        var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        File.WriteAllText(tmp, text, new UTF8Encoding(false));
        try
        {
            if (File.Exists(path)) File.Delete(path);
            File.Move(tmp, path);
        }
        catch (IOException) when (File.Exists(path))
        {
            File.Delete(tmp);
        }
    }

    // ── time scales ─────────────────────

    private static double Jd(int y, int m, int d)
    {
        if (m <= 2) { y--; m += 12; }
        var a = y / 100;
        return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + d + 2 - a + a / 4 - 1524.5;
    }

    private static readonly DateTime Epoch = new DateTime(2000, 1, 1);

    /// <summary>JD(UT) → JST の通日（2000-01-01 = 0）。</summary>
    private static int JstDay(double jdUt) => (int)Math.Floor(jdUt + 9.0 / 24.0 - 2451544.5);

    private static string DayText(int day) => Epoch.AddDays(day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>JD(UT) → JST の分単位（四捨五入）。</summary>
    private static DateTime JstMinute(double jdUt) =>
        Epoch.AddMinutes(Math.Round((jdUt + 9.0 / 24.0 - 2451544.5) * 1440.0));

    /// <summary>ΔT = TT − UT in seconds (Espenak–Meeus polynomials, 1900–2150).</summary>
    private static double DeltaT(double jd)
    {
        var y = 2000.0 + (jd - J2000) / 365.25;
        double t;
        if (y < 1920) { t = y - 1900; return -2.79 + 1.494119 * t - 0.0598939 * t * t + 0.0061966 * t * t * t - 0.000197 * t * t * t * t; }
        if (y < 1941) { t = y - 1920; return 21.20 + 0.84493 * t - 0.076100 * t * t + 0.0020936 * t * t * t; }
        if (y < 1961) { t = y - 1950; return 29.07 + 0.407 * t - t * t / 233 + t * t * t / 2547; }
        if (y < 1986) { t = y - 1975; return 45.45 + 1.067 * t - t * t / 260 - t * t * t / 718; }
        if (y < 2005)
        {
            t = y - 2000;
            return 63.86 + 0.3345 * t - 0.060374 * t * t + 0.0017275 * t * t * t + 0.000651814 * t * t * t * t + 0.00002373599 * t * t * t * t * t;
        }
        if (y < 2050) { t = y - 2000; return 62.92 + 0.32217 * t + 0.005589 * t * t; }
        t = (y - 1820) / 100;
        return -20 + 32 * t * t - 0.5628 * (2150 - y);
    }

    // ── the Sun ─────────────────────

    /// <summary>Solar term i (0 = 小寒 … 23 = 冬至) of year y, as JD(UT).</summary>
    private static double SolarTermUt(int y, int i)
    {
        var target = (285.0 + 15.0 * i) % 360.0;
        var jde = Jd(y, 1, 6) + 15.2184 * i;
        for (var n = 0; n < 20; n++)
        {
            var diff = Normalize(target - SunApparentLongitude(jde) + 180.0) - 180.0;
            jde += diff * 365.2422 / 360.0;
            if (Math.Abs(diff) < 1e-8) break;
        }
        return jde - DeltaT(jde) / 86400.0;
    }

    /// <summary>Main VSOP87 terms of the Earth's heliocentric longitude: amplitude ×1e-8 rad, phase, frequency.</summary>
    private static readonly double[][][] EarthL =
    {
        new[]
        {
            new[] { 175347046.0, 0, 0 }, new[] { 3341656.0, 4.6692568, 6283.0758500 }, new[] { 34894.0, 4.62610, 12566.15170 },
            new[] { 3497.0, 2.7441, 5753.3849 }, new[] { 3418.0, 2.8289, 3.5231 }, new[] { 3136.0, 3.6277, 77713.7715 },
            new[] { 2676.0, 4.4181, 7860.4194 }, new[] { 2343.0, 6.1352, 3930.2097 }, new[] { 1324.0, 0.7425, 11506.7698 },
            new[] { 1273.0, 2.0371, 529.6910 }, new[] { 1199.0, 1.1096, 1577.3435 }, new[] { 990.0, 5.233, 5884.927 },
            new[] { 902.0, 2.045, 26.298 }, new[] { 857.0, 3.508, 398.149 }, new[] { 780.0, 1.179, 5223.694 },
            new[] { 753.0, 2.533, 5507.553 }, new[] { 505.0, 4.583, 18849.228 }, new[] { 492.0, 4.205, 775.523 },
            new[] { 357.0, 2.920, 0.067 }, new[] { 317.0, 5.849, 11790.629 }, new[] { 284.0, 1.899, 796.298 },
            new[] { 271.0, 0.315, 10977.079 }, new[] { 243.0, 0.345, 5486.778 }, new[] { 206.0, 4.806, 2544.314 },
            new[] { 205.0, 1.869, 5573.143 }, new[] { 202.0, 2.458, 6069.777 }, new[] { 156.0, 0.833, 213.299 },
            new[] { 132.0, 3.411, 2942.463 }, new[] { 126.0, 1.083, 20.775 }, new[] { 115.0, 0.645, 0.980 },
            new[] { 103.0, 0.636, 4694.003 }, new[] { 102.0, 0.976, 15720.839 }, new[] { 102.0, 4.267, 7.114 },
            new[] { 99.0, 6.21, 2146.17 }, new[] { 98.0, 0.68, 155.42 }, new[] { 86.0, 5.98, 161000.69 },
            new[] { 85.0, 1.30, 6275.96 }, new[] { 85.0, 3.67, 71430.70 }, new[] { 80.0, 1.81, 17260.15 },
        },
        new[]
        {
            new[] { 628331966747.0, 0, 0 }, new[] { 206059.0, 2.678235, 6283.075850 }, new[] { 4303.0, 2.6351, 12566.1517 },
            new[] { 425.0, 1.590, 3.523 }, new[] { 119.0, 5.796, 26.298 }, new[] { 109.0, 2.966, 1577.344 },
            new[] { 93.0, 2.59, 18849.23 }, new[] { 72.0, 1.14, 529.69 }, new[] { 68.0, 1.87, 398.15 },
            new[] { 67.0, 4.41, 5507.55 }, new[] { 59.0, 2.89, 5223.69 }, new[] { 56.0, 2.17, 155.42 },
        },
        new[] { new[] { 52919.0, 0, 0 }, new[] { 8720.0, 1.0721, 6283.0758 }, new[] { 309.0, 0.867, 12566.152 } },
        new[] { new[] { 289.0, 5.844, 6283.076 }, new[] { 35.0, 0, 0 }, new[] { 17.0, 5.49, 12566.15 } },
        new[] { new[] { 114.0, 3.142, 0 } },
    };

    /// <summary>Apparent geocentric longitude of the Sun in degrees (equinox of date) at JDE.</summary>
    private static double SunApparentLongitude(double jde)
    {
        var tau = (jde - J2000) / 365250.0;
        double l = 0, power = 1;
        foreach (var series in EarthL)
        {
            double sum = 0;
            foreach (var term in series) sum += term[0] * Math.Cos(term[1] + term[2] * tau);
            l += sum * power;
            power *= tau;
        }
        var t = tau * 10;
        var sun = l / 1e8 / Deg + 180.0 - 0.09033 / 3600.0;
        // Nutation in longitude (main terms) and annual aberration with the Earth's distance.
        var omega = (125.04452 - 1934.136261 * t) * Deg;
        var ls = (280.4665 + 36000.7698 * t) * Deg;
        var lm = (218.3165 + 481267.8813 * t) * Deg;
        var dpsi = -17.20 * Math.Sin(omega) - 1.32 * Math.Sin(2 * ls) - 0.23 * Math.Sin(2 * lm) + 0.21 * Math.Sin(2 * omega);
        var m = (357.52911 + 35999.05029 * t) * Deg;
        var r = 1.000140 - 0.016708 * Math.Cos(m) - 0.000141 * Math.Cos(2 * m);
        return Normalize(sun + (dpsi - 20.4898 / r) / 3600.0);
    }

    // ── the Moon ─────────────────────

    /// <summary>New moon number k (0 = 2000-01-06) as JDE, Meeus ch. 49.</summary>
    private static double NewMoonJde(int k)
    {
        var t = k / 1236.85;
        var jde = 2451550.09766 + 29.530588861 * k + 0.00015437 * t * t - 0.000000150 * t * t * t + 0.00000000073 * t * t * t * t;
        var e = 1 - 0.002516 * t - 0.0000074 * t * t;
        var m = (2.5534 + 29.10535670 * k - 0.0000014 * t * t - 0.00000011 * t * t * t) * Deg;
        var mp = (201.5643 + 385.81693528 * k + 0.0107582 * t * t + 0.00001238 * t * t * t - 0.000000058 * t * t * t * t) * Deg;
        var f = (160.7108 + 390.67050284 * k - 0.0016118 * t * t - 0.00000227 * t * t * t + 0.000000011 * t * t * t * t) * Deg;
        var om = (124.7746 - 1.56375588 * k + 0.0020672 * t * t + 0.00000215 * t * t * t) * Deg;
        jde += -0.40720 * Math.Sin(mp) + 0.17241 * e * Math.Sin(m) + 0.01608 * Math.Sin(2 * mp) + 0.01039 * Math.Sin(2 * f)
            + 0.00739 * e * Math.Sin(mp - m) - 0.00514 * e * Math.Sin(mp + m) + 0.00208 * e * e * Math.Sin(2 * m)
            - 0.00111 * Math.Sin(mp - 2 * f) - 0.00057 * Math.Sin(mp + 2 * f) + 0.00056 * e * Math.Sin(2 * mp + m)
            - 0.00042 * Math.Sin(3 * mp) + 0.00042 * e * Math.Sin(m + 2 * f) + 0.00038 * e * Math.Sin(m - 2 * f)
            - 0.00024 * e * Math.Sin(2 * mp - m) - 0.00017 * Math.Sin(om) - 0.00007 * Math.Sin(mp + 2 * m)
            + 0.00004 * Math.Sin(2 * mp - 2 * f) + 0.00004 * Math.Sin(3 * m) + 0.00003 * Math.Sin(mp + m - 2 * f)
            + 0.00003 * Math.Sin(2 * mp + 2 * f) - 0.00003 * Math.Sin(mp + m + 2 * f) + 0.00003 * Math.Sin(mp - m + 2 * f)
            - 0.00002 * Math.Sin(mp - m - 2 * f) - 0.00002 * Math.Sin(3 * mp + m) + 0.00002 * Math.Sin(4 * mp);
        double[] a0 = { 299.77, 251.88, 251.83, 349.42, 84.66, 141.74, 207.14, 154.84, 34.52, 207.19, 291.34, 161.72, 239.56, 331.55 };
        double[] a1 = { 0.107408, 0.016321, 26.651886, 36.412478, 18.206239, 53.303771, 2.453732, 7.306860, 27.261239, 0.121824, 1.844379, 24.198154, 25.513099, 3.592518 };
        double[] amp = { 0.000325, 0.000165, 0.000164, 0.000126, 0.000110, 0.000062, 0.000060, 0.000056, 0.000047, 0.000042, 0.000040, 0.000037, 0.000035, 0.000023 };
        for (var i = 0; i < 14; i++)
            jde += amp[i] * Math.Sin((a0[i] + a1[i] * k - (i == 0 ? 0.009173 * t * t : 0)) * Deg);
        return jde;
    }

    private static double Normalize(double deg)
    {
        deg %= 360.0;
        return deg < 0 ? deg + 360.0 : deg;
    }
}
