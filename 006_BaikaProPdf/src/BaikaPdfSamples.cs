/*
 * Builds sample export requests from fixed inputs by running the composers. BuildSampleRequest
 * chooses its path from the kind string. One path is a compatibility reading for two sample
 * people; the other is a single reading cast at CastAtJst, with its export kind picked by a
 * switch. For cast-detail, BuildAuxiliary adds year and monthly documents and the life key, and
 * every result goes through BaikaPdfRequestFactory, so the same key checks apply.
 */
using System;
using System.IO;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;

namespace BaikaPro.Pdf;

/// <summary>
/// 固定の見本入力から、鑑定書PDFの出力リクエストを組み立てます。
/// </summary>
internal static class BaikaPdfSamples
{
    /// <summary>
    /// The year document and the monthly series both use this one lunar year, so they describe the
    /// same year.
    /// </summary>
    private const int LunarYear = 2026;

    private static readonly DateTime CastAtJst = new DateTime(2026, 10, 19, 14, 30, 0); // サンプル起卦

    public static ReportExportRequest BuildSampleRequest(string kind, string? outputDirectory = null, bool isTrial = false)
    {
        // Without a directory, output goes to a fixed folder under the system temp path.
        var outDir = outputDirectory ?? Path.Combine(Path.GetTempPath(), "BaikaProSamplePdf");
        var profile = BaikaProfilePresets.Standard;
        var engine = new BaikaEngine();
        var composer = new BaikaReadingComposer(engine, new BaikaTextRepository());
        var subject = new ReadingSubject("サンプル 花子", null, new DateOnly(1990, 1, 1), Gender.Female);
        var birth = new DateTime(1990, 1, 1, 12, 0, 0);

        // The kind match ignores case, and the document's own SubjectKey is passed as the expected
        // key, so the key check always compares the document with itself.
        if (kind.Equals("compatibility", StringComparison.OrdinalIgnoreCase))
        {
            var comp = new BaikaCompatibilityComposer(engine, composer, new BaikaTextRepository()).Compose(
                new BaikaCompatibilityRequest(
                    new BaikaCompatibilityPerson("サンプル 花子", null, birth, false, Gender.Female),
                    new BaikaCompatibilityPerson("サンプル 太郎", null, new DateTime(1988, 2, 2, 12, 0, 0), false, Gender.Male),
                    CastAtJst, profile));
            return BaikaPdfRequestFactory.FromCompatibility(comp, comp.SubjectKey, outDir, null, isTrial, null, null);
        }

        var request = new BaikaReadingRequest(subject, "仕事の進め方", CastInput.FromTime(CastAtJst), profile, null);
        var doc = composer.Compose(request);

        (ReportExportKind Kind, BaikaPeriodDocument? Year, BaikaMonthlySeries? Months, string? LifeKey) aux =
            kind.ToLowerInvariant() switch
            {
                "summary" => (ReportExportKind.Summary, null, null, null),
                "cast-detail" => BuildAuxiliary(composer, subject, birth, profile),
                _ => (ReportExportKind.Detailed, null, null, null),
            };

        // summary maps to Summary and cast-detail maps to LifeYear with the auxiliary documents.
        // Any other string maps to Detailed, and the lowercasing makes the switch
        // case-insensitive.
        return BaikaPdfRequestFactory.FromReading(
            doc, request.SubjectKey, aux.Kind, outDir, null, isTrial, null, null,
            aux.Year, aux.Months, aux.LifeKey);
    }

    private static (ReportExportKind, BaikaPeriodDocument?, BaikaMonthlySeries?, string?) BuildAuxiliary(
        BaikaReadingComposer composer,
        ReadingSubject subject,
        DateTime birth,
        BaikaProfile profile)
    {
        // The life reading is composed first because the year and monthly documents are built from
        // it. The key is built from the same subject, input and profile.
        var life = composer.ComposeLife(subject, birth, false, profile).Reading;
        var year = composer.ComposeYear(subject, life, LunarYear, profile);
        var months = composer.ComposeMonthlySeries(subject, life, LunarYear, profile);
        return (ReportExportKind.LifeYear, year, months, BaikaSubjectKey.Build(subject, "", life.Input, profile));
    }
}
