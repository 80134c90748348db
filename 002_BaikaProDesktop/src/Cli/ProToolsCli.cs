/*
 * Exports premium PDF reports from command-line arguments and records each outcome as a JSON
 * result file in the output directory. Every public export first passes the premium gate. When
 * that gate fails, it writes a result with an empty OutputPath and returns false. Otherwise the
 * method resolves the directory, builds a subject and ruleset profile from arguments with
 * defaults, and calls the matching exporter from the service provider. Finish then writes the
 * exporter's result and reports success only when an output path came back. The diff export also
 * goes through the shell view model to find or create the customer, composes a reading for the
 * current cast, and merges it into the stored history.
 */
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace BaikaPro.Desktop.Cli;

/// <summary>
/// UI smoke 用 CLI: Pro ツール（択日 / 暦 / 手帳 / リピーター差分 PDF）。
/// 本番と同じゲート → サービス → 出力ディレクトリの result.json 契約に従う。
/// 引数: --export-calendar-pdf DIR / --export-takujitsu-pdf DIR / --export-techo-pdf DIR / --export-diff-pdf DIR
/// 共通: --name 氏名 --birth YYYY-MM-DD --time HH:mm --gender 男|女|unknown --ruleset standard|risshun_latezi
/// </summary>
internal static class ProToolsCli
{
    /// <summary>
    /// Finds the value for key in either "key value" or "key=value" form, matching the key
    /// case-insensitively and returning the first match from the left. For example, ["--year",
    /// "2025"] and ["--year=\"2025\""] both give "2025". Only the "=" form has its quotes trimmed.
    /// A key that is the last argument has no value and is skipped, and a key that never appears
    /// gives null.
    /// </summary>
    private static string? Arg(string[] args, string key)
    {
        for (var a = 0; a < args.Length; a++)
        {
            if (args[a].Equals(key, StringComparison.OrdinalIgnoreCase) && a + 1 < args.Length)
            {
                return args[a + 1];
            }

            if (args[a].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                return args[a][(key.Length + 1)..].Trim('"');
            }
        }

        return null;
    }

    /// <summary>
    /// Pro ツールのガード（AppEdition.IsPremium）。
    /// false ならガード失敗の result を書き込み、呼び出し側は即 return false する。
    /// </summary>
    private static bool GuardProTool(string toolName, string outputDirectory, string resultFileName)
    {
        // The gate only reads the edition flag; no service is resolved before it passes.
        if (BaikaPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            return true;
        }

        // The failure result is still written, so a checker reading the result file sees an empty
        // OutputPath, zero bytes and the message. The relaxed encoder keeps the Japanese text
        // unescaped, and UTF8Encoding(true) writes a byte-order mark.
        var message = BaikaPro.Application.Operations.BaikaProTools.PremiumOnlyMessage(toolName);
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        File.WriteAllText(
            Path.Combine(fullDirectory, resultFileName),
            JsonSerializer.Serialize(new { OutputPath = "", BytesWritten = 0, Message = message }, new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }),
            new System.Text.UTF8Encoding(true));
        Console.Error.WriteLine(message);
        return false;
    }

    /// <summary>
    /// Returns null for missing or unparsable text, so every caller supplies its own default with
    /// ??. Parsing uses the invariant culture, so "1990-01-01" is read the same on any machine.
    /// </summary>
    private static DateOnly? ParseDate(string? text)
        => DateOnly.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date)
            ? date
            : null;

    private static BaikaPro.Rulesets.BaikaProfile ProfileOf(string[] args)
    {
        // Matching ignores case, and any value other than risshun or risshun_latezi, including a
        // typo, silently selects Standard.
        var rulesetText = (Arg(args, "--ruleset") ?? "standard").Trim().ToLowerInvariant();
        return rulesetText is "risshun" or "risshun_latezi"
            ? BaikaPro.Rulesets.BaikaProfilePresets.RisshunLateZi
            : BaikaPro.Rulesets.BaikaProfilePresets.Standard;
    }

    private static BaikaPro.Application.Operations.BaikaToolsSubject SubjectOf(string[] args, string? customerId = null)
    {
        var name = Arg(args, "--name") ?? "サンプル 花子";
        var birth = ParseDate(Arg(args, "--birth")) ?? new DateOnly(1990, 1, 1);
        // An omitted --time defaults to "12:00", which parses, so timeKnown is true. Only a value
        // that fails to parse gives timeKnown false, and noon is then used. This parse uses the
        // current culture.
        var timeKnown = TimeOnly.TryParse(Arg(args, "--time") ?? "12:00", out var time);
        // The gender match is case-sensitive, so "Male" or "unknown" both map to Unknown.
        var gender = (Arg(args, "--gender") ?? "女") switch
        {
            "男" or "male" or "m" => FortuneKit.Domain.Gender.Male,
            "女" or "female" or "f" => FortuneKit.Domain.Gender.Female,
            _ => FortuneKit.Domain.Gender.Unknown,
        };
        return new BaikaPro.Application.Operations.BaikaToolsSubject(
            new BaikaPro.Application.Readings.ReadingSubject(name, customerId, birth, gender),
            birth.ToDateTime(timeKnown ? time : new TimeOnly(12, 0)),
            timeKnown);
    }

    /// <summary>
    /// The result file is written whether or not the export succeeded. Success depends only on
    /// outputPath being non-empty, and on failure the message goes to standard error.
    /// </summary>
    private static bool Finish(string resultFileName, string fullDirectory, object result, string? outputPath, string message)
    {
        File.WriteAllText(
            Path.Combine(fullDirectory, resultFileName),
            JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }),
            new System.Text.UTF8Encoding(true));
        if (string.IsNullOrEmpty(outputPath))
        {
            Console.Error.WriteLine(message);
            return false;
        }

        return true;
    }

    public static bool ExportCalendarPdf(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!GuardProTool("梅花暦PDF", outputDirectory, "calendar-pdf-result.json"))
        {
            return false;
        }

        // Year and month default to the local current date when missing or unparsable. The month
        // is not range-checked here.
        var nowCal = DateTime.Now;
        var year = int.TryParse(Arg(args, "--year"), out var yy) ? yy : nowCal.Year;
        var month = int.TryParse(Arg(args, "--month"), out var mm) ? mm : nowCal.Month;
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        var subjectCal = SubjectOf(args);
        var calendar = provider.GetRequiredService<BaikaPro.Application.Operations.IBaikaCalendarPdfExporter>().Export(new BaikaPro.Application.Operations.BaikaCalendarPdfRequest(
            subjectCal.Subject.DisplayName, year, month, ProfileOf(args), fullDirectory,
            provider.GetRequiredService<FortuneKit.Application.Operations.IPractitionerProfileStore>().Load(), false));
        return Finish("calendar-pdf-result.json", fullDirectory, calendar, calendar.OutputPath, calendar.Message);
    }

    public static bool ExportTakujitsuPdf(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!GuardProTool("目的別択日レポートPDF", outputDirectory, "takujitsu-pdf-result.json"))
        {
            return false;
        }

        // The report window starts today and spans 90 days unless --from or --days override it.
        var from = ParseDate(Arg(args, "--from")) ?? DateOnly.FromDateTime(DateTime.Now);
        var days = int.TryParse(Arg(args, "--days"), out var dd) ? dd : 90;
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        var subject = SubjectOf(args);
        var takujitsu = provider.GetRequiredService<BaikaPro.Application.Operations.IBaikaTakujitsuPdfExporter>().Export(new BaikaPro.Application.Operations.BaikaTakujitsuPdfRequest(
            subject.Subject.DisplayName, from, days, subject, ProfileOf(args), fullDirectory,
            provider.GetRequiredService<FortuneKit.Application.Operations.IPractitionerProfileStore>().Load(), false));
        return Finish("takujitsu-pdf-result.json", fullDirectory, takujitsu, takujitsu.OutputPath, takujitsu.Message);
    }

    public static bool ExportTechoPdf(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!GuardProTool("年間手帳PDF", outputDirectory, "techo-pdf-result.json"))
        {
            return false;
        }

        // The year defaults to the current local year.
        var year = int.TryParse(Arg(args, "--year"), out var yy) ? yy : DateTime.Now.Year;
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        var subject = SubjectOf(args);
        var techo = provider.GetRequiredService<BaikaPro.Application.Operations.IBaikaTechoPdfExporter>().Export(new BaikaPro.Application.Operations.BaikaTechoPdfRequest(
            subject.Subject.DisplayName, year, subject, ProfileOf(args), fullDirectory,
            provider.GetRequiredService<FortuneKit.Application.Operations.IPractitionerProfileStore>().Load(), false));
        return Finish("techo-pdf-result.json", fullDirectory, techo, techo.OutputPath, techo.Message);
    }

    /// <summary>
    /// リピーター差分 PDF。
    /// 今回の鑑定を履歴に加えた差分を出力する（--record-history で今回分の履歴保存も行う）。
    /// </summary>
    public static bool ExportDiffPdf(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!GuardProTool("リピーター差分レポートPDF", outputDirectory, "diff-pdf-result.json"))
        {
            return false;
        }

        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        var from = ParseDate(Arg(args, "--from"));
        var subject = SubjectOf(args);
        var shell = provider.GetRequiredService<BaikaPro.Presentation.ViewModels.ShellViewModel>();
        shell.IsActivated = true;
        var name = subject.Subject.DisplayName;
        // Customers are matched by exact display name, and the first match wins if several share a
        // name.
        var customer = shell.Customers.FirstOrDefault(c => c.DisplayName == name);
        if (customer == null)
        {
            // 該当顧客がいなければ、引数の生年月日・時刻・性別で作成する。
            shell.NewCustomerDisplayName = name;
            // The form texts leave birth time empty when it was not known. The gender text is 男
            // only for Male and 女 otherwise.
            shell.NewCustomerBirthDateText = subject.Subject.BirthDate?.ToString("yyyy/MM/dd") ?? "";
            shell.NewCustomerBirthTimeText = subject.BirthTimeKnown ? subject.BirthJst.ToString("HH:mm") : "";
            shell.NewCustomerGenderText = subject.Subject.Gender == FortuneKit.Domain.Gender.Male ? "男" : "女";
            shell.CreateCustomerCommand.Execute(null);
            // The customer is looked up again after the create command. If creation added nothing,
            // customer stays null and the empty-id check below stops the export.
            customer = shell.Customers.FirstOrDefault(c => c.DisplayName == name);
        }

        var customerId = customer?.CustomerId ?? "";
        if (string.IsNullOrWhiteSpace(customerId))
        {
            // This path returns false without writing diff-pdf-result.json, unlike the premium
            // gate failure.
            Console.Error.WriteLine("顧客を特定できませんでした（--name を確認してください）。");
            return false;
        }

        var profile = ProfileOf(args);
        var composer = provider.GetRequiredService<BaikaPro.Application.Readings.BaikaReadingComposer>();
        // --cast-at is parsed with the current culture and falls back to the current local time.
        var castAt = DateTime.TryParse(Arg(args, "--cast-at"), out var ca) ? ca : DateTime.Now;
        var reading = composer.Compose(new BaikaPro.Application.Readings.BaikaReadingRequest(
            new BaikaPro.Application.Readings.ReadingSubject(name, customerId, subject.Subject.BirthDate, subject.Subject.Gender),
            Arg(args, "--question") ?? "", BaikaPro.Core.Domain.CastInput.FromTime(castAt), profile));
        var current = BaikaPro.Application.Operations.BaikaDiffBuilder.ToEntry(customerId, reading);
        var store = provider.GetRequiredService<BaikaPro.Application.Operations.ICastHistoryStore>();
        // The flag is matched exactly and case-sensitively, unlike the keyed lookups in Arg.
        if (args.Contains("--record-history"))
        {
            store.Append(customerId, current);
        }

        // If --record-history already stored the entry and Load returns it, the EntryId check
        // keeps it from appearing twice. Without the flag, the current entry is added only to this
        // in-memory list.
        var entries = store.Load(customerId).ToList();
        if (entries.All(e => e.EntryId != current.EntryId))
        {
            entries.Add(current);
        }

        // When --from is absent, 1900-01-01 is passed together with false, so the fourth argument
        // tells the exporter whether the start date came from the arguments.
        var diff = provider.GetRequiredService<BaikaPro.Application.Operations.IBaikaDiffPdfExporter>().Export(
            new BaikaPro.Application.Operations.BaikaDiffPdfRequest(
                name,
                from ?? new DateOnly(1900, 1, 1),
                entries,
                from is not null,
                fullDirectory,
                provider.GetRequiredService<FortuneKit.Application.Operations.IPractitionerProfileStore>().Load(),
                false));
        return Finish("diff-pdf-result.json", fullDirectory, diff, diff.OutputPath, diff.Message);
    }
}
