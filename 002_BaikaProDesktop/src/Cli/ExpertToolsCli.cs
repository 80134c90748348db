/*
 * Runs the premium desktop tools from the command line and leaves each tool's files plus a result
 * JSON in the chosen output folder. Every public entry point follows the same path: Guard checks
 * the edition, PrepareOutput resolves and creates the folder, and the input is built from options
 * read by Arg, from the customer or practice store, or from a sample subject made by SubjectOf. An
 * exporter is then resolved from the service provider, and its outcome goes through Finish or an
 * equivalent inline check. Stores are always initialized before they are queried. Asynchronous use
 * cases are awaited synchronously. The returned boolean tells the caller whether an output file
 * was produced, and failure messages go to standard error.
 */
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Pdf;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Presentation.ViewModels;
using BaikaPro.Rulesets;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using FortuneKit.Pdf;
using Microsoft.Extensions.DependencyInjection;
namespace BaikaPro.Desktop.Cli;

/// <summary>
/// 専門家ツールをCLIから走らせて、出力フォルダに結果JSONとファイルを残す“検証用口”。
/// 流派比較／家族相性マトリクス／メール鑑定／講師キット／フォロー／鑑定準備シート／SNS素材／月運深掘り／
/// テキスト・RTF／予約の.ics／一括量産 を扱う。
/// 共通の指定：--ruleset=standard|risshun（流派）／--name／--birth yyyy-MM-dd／--time HH:mm／--gender 男|女
/// </summary>
internal static class ExpertToolsCli
{
    /// <summary>--key value／--key=value を読む。</summary>
    private static string? Arg(string[] args, string key)
    {
        // Scans the arguments from the left, so when a key is given twice the first occurrence
        // wins.
        for (int a = 0; a < args.Length; a++)
        {
            // Handles the space-separated form: the key must match case-insensitively and a
            // following element must exist, and that element is returned whatever it holds. A key
            // in the last position has no value, so the loop moves on and the method ends in null.
            if (args[a].Equals(key, StringComparison.OrdinalIgnoreCase) && a + 1 < args.Length) return args[a + 1];
            // Handles the '=' form by cutting off the key and the '=' and then trimming
            // surrounding double quotes, so --name="A B" gives A B. Because the test uses key +
            // "=", asking for --name does not match --names=x.
            if (args[a].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) return args[a].Substring(key.Length + 1).Trim('"');
        }
        // Null means the option is absent, and callers substitute their defaults with the ??
        // operator.
        return null;
    }

    /// <summary>プレミアム版以外では使えない旨を結果JSONと標準エラーに出して false を返す。</summary>
    private static bool Guard(string toolName, string outputDirectory, string resultFileName)
    {
        // The premium edition passes straight through, and nothing is written.
        if (AppEdition.IsPremium) return true;
        // The failure JSON has the same shape that the export failures below write (empty
        // OutputPath, PageCount 0, Message), so whoever reads the result file sees one format for
        // every refusal.
        string message = BaikaProTools.PremiumOnlyMessage(toolName);
        string directory = Path.GetFullPath(outputDirectory);
        // The folder is created here as well because Guard always runs before PrepareOutput, and
        // the result file needs somewhere to go.
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, resultFileName),
            JsonSerializer.Serialize(new { OutputPath = "", PageCount = 0, Message = message }, Json),
            new UTF8Encoding(true));
        Console.Error.WriteLine(message);
        return false;
    }

    /// <summary>
    /// Returns an absolute path, so exporters and result JSON receive a location that does not
    /// depend on the working directory. CreateDirectory does nothing when the folder already
    /// exists.
    /// </summary>
    private static string PrepareOutput(string outputDirectory)
    {
        string directory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(directory);
        return directory;
    }

    /// <summary>
    /// Overwrites any earlier result file of the same name, using the shared Json options and UTF-8
    /// with a byte-order mark.
    /// </summary>
    private static void WriteResultJson(string directory, string fileName, object value)
        => File.WriteAllText(Path.Combine(directory, fileName), JsonSerializer.Serialize(value, Json), new UTF8Encoding(true));

    /// <summary>
    /// The result JSON is written whether the export succeeded or not. Success is judged only by a
    /// non-empty outputPath, and only a failure prints the message to standard error.
    /// </summary>
    private static bool Finish(string resultFileName, string dir, object result, string outputPath, string message)
    {
        WriteResultJson(dir, resultFileName, result);
        if (!string.IsNullOrEmpty(outputPath)) return true;
        Console.Error.WriteLine(message); return false;
    }

    /// <summary>
    /// Slashes are turned into hyphens so that both 1990/1/1 and 1990-01-01 parse under the
    /// invariant culture. A null or unparsable value yields null, which callers replace with their
    /// defaults.
    /// </summary>
    private static DateOnly? ParseDate(string? text)
        => DateOnly.TryParse(text?.Replace('/', '-'), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly d) ? d : null;

    /// <summary>流派指定。risshun／standard 以外は標準。</summary>
    private static BaikaProfile ProfileOf(string[] args)
    {
        // A missing --ruleset counts as standard, and the comparison ignores case and surrounding
        // spaces.
        string name = (Arg(args, "--ruleset") ?? "standard").Trim().ToLowerInvariant();
        // Both risshun and risshun_latezi select the RisshunLateZi preset. Every other value,
        // including a misspelling, silently yields Standard.
        return name is "risshun" or "risshun_latezi" ? BaikaProfilePresets.RisshunLateZi : BaikaProfilePresets.Standard;
    }

    /// <summary>検証用の仮の対象者。--name／--birth／--time／--gender で上書きできる。既定は「サンプル 花子」1990-01-01。</summary>
    private static BaikaToolsSubject SubjectOf(string[] args, string defaultName = "サンプル 花子")
    {
        string name = Arg(args, "--name") ?? defaultName;
        // An absent or unparsable --birth falls back to 1990-01-01.
        DateOnly birth = ParseDate(Arg(args, "--birth")) ?? new DateOnly(1990, 1, 1);
        // When --time is absent, the literal "12:00" is parsed, so hasTime becomes true. hasTime
        // is false only when a supplied --time fails to parse, and TryParse uses the current
        // culture.
        bool hasTime = TimeOnly.TryParse(Arg(args, "--time") ?? "12:00", out TimeOnly time);
        // Matching is exact and case-sensitive: "m" maps to Male, "M" falls to Other, and a
        // missing option defaults to Female.
        Gender gender = (Arg(args, "--gender") ?? "女") switch { "男" or "male" or "m" => Gender.Male, "女" or "female" or "f" => Gender.Female, _ => Gender.Other };
        // The birth moment is the birth date at the parsed time, or at noon when parsing failed.
        // The hasTime flag travels with it so later steps know whether the hour is real. The name
        // is trimmed here.
        return new BaikaToolsSubject(new ReadingSubject(name.Trim(), null, birth, gender), birth.ToDateTime(hasTime ? time : new TimeOnly(12, 0)), hasTime);
    }

    /// <summary>基準月日（--base-date）。既定は今日（暦の範囲外なら今日）。</summary>
    private static DateOnly BaseDate(string[] args, string key = "--base-date")
    {
        // A missing or unparsable date falls back to today's local date.
        DateOnly d = ParseDate(Arg(args, key)) ?? DateOnly.FromDateTime(DateTime.Now);
        // A date outside the LunarConverter range is replaced by today as well, so --base-date
        // with a year the calendar does not cover quietly uses the run date.
        return d >= LunarConverter.MinDate && d <= LunarConverter.MaxDate ? d : DateOnly.FromDateTime(DateTime.Now);
    }

    /// <summary>対象者と起卦時刻（--cast-at、既定は現在）から鑑定ドキュメントを組み立てる。</summary>
    private static BaikaReadingDocument ComposeDocument(IServiceProvider provider, string[] args)
    {
        BaikaToolsSubject subject = SubjectOf(args);
        // DateTime.TryParse follows the current culture. Without a usable --cast-at the cast uses
        // the current moment, so two runs give different readings unless the time is pinned.
        DateTime castAt = DateTime.TryParse(Arg(args, "--cast-at"), out DateTime c) ? c : DateTime.Now;
        // A missing --question becomes an empty string, and the final null is passed through
        // unchanged.
        return provider.GetRequiredService<BaikaReadingComposer>().Compose(new BaikaReadingRequest(
            subject.Subject, Arg(args, "--question") ?? "", CastInput.FromTime(castAt), ProfileOf(args), null));
    }

    private static IReadOnlyList<CustomerListItemDto> LoadCustomers(IServiceProvider provider, int limit)
    {
        // The customer store must be initialized before it is searched.
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // Searches with empty text, the given limit and offset 0, so callers see at most the first
        // page of limit customers in the store's order.
        return provider.GetRequiredService<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", limit, 0)).GetAwaiter().GetResult();
    }

    private static BaikaCompatibilityPerson PersonOf(CustomerListItemDto c)
    {
        // An unknown birth time becomes noon, and the separate flag below records that it was not
        // known.
        DateTime birth = c.BirthDate.ToDateTime(c.BirthTime ?? new TimeOnly(12, 0));
        return new BaikaCompatibilityPerson(c.DisplayName, c.CustomerId, birth, c.BirthTime is not null, c.Gender);
    }

    /// <summary>年の加減算（存在しない日は月末に丸める）。</summary>
    private static DateOnly AddYears(DateOnly d, int years) => new(d.Year + years, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(d.Year + years, d.Month)));

    // ---------- 汎用データ作成（--qa-seed） ----------

    /// <summary>画面確認用のサンプル顧客・予約を作る。本番DBを守るため **BAIKA_PRO_DATA_DIR が指定されているときだけ**動く（隔離ディレクトリ限定）。</summary>
    public static bool QaSeed(IServiceProvider provider, string outputDirectory)
    {
        // The edition check comes first, so a non-premium build writes its refusal JSON even when
        // the data directory is unset.
        if (!Guard("QA用サンプルデータ作成", outputDirectory, "qa-seed-result.json")) return false;
        // Refuses unless BAIKA_PRO_DATA_DIR holds a non-blank value. In that case nothing is
        // written to the output folder and no result JSON appears.
        if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(BaikaAppPlatform.DataDirVariable)))
        {
            Console.Error.WriteLine("--qa-seed は BAIKA_PRO_DATA_DIR（QA用の隔離ディレクトリ）を指定したときだけ実行できます。本番の顧客DBには作成しません。");
            return false;
        }
        // The output folder is only created here. This tool writes no result JSON, and its outcome
        // is reported on the console.
        PrepareOutput(outputDirectory);

        // Both stores are initialized because customers, a reading session and appointments are
        // all created below.
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var createCustomer = provider.GetRequiredService<CreateCustomerUseCase>();
        DateOnly today = DateOnly.FromDateTime(DateTime.Now);
        // The father's and mother's birthdays are set relative to the run date, always landing 10
        // and 40 days after today, 58 and 55 years back. The other dates are fixed. Birth times
        // are mixed between known and unknown, and two customers share the display name "検証 重複".
        var specs = new (string 名前, DateOnly 生年月日, TimeOnly? 出生時刻, Gender 性別)[]
        {
            ("検証家族 父", AddYears(today.AddDays(10), -58), new TimeOnly(7, 30), Gender.Male),
            ("検証家族 母", AddYears(today.AddDays(40), -55), null, Gender.Female),
            ("検証家族 長男", new DateOnly(1996, 11, 5), new TimeOnly(23, 40), Gender.Male),
            ("検証家族 長女", new DateOnly(1999, 12, 2), null, Gender.Female),
            ("検証家族 祖父", new DateOnly(1943, 5, 30), null, Gender.Male),
            ("検証家族 祖母", new DateOnly(1946, 8, 18), new TimeOnly(15, 0), Gender.Female),
            ("検証 重複", new DateOnly(1980, 1, 1), null, Gender.Male),
            ("検証 重複", new DateOnly(1981, 2, 2), null, Gender.Female),
        };
        // Holds the customer ID of the father entry once it is created; the reading session below
        // depends on it.
        string? first = null;
        foreach (var spec in specs)
        {
            var detail = createCustomer.ExecuteAsync(new CreateCustomerRequest(
                spec.名前, "", spec.生年月日, spec.出生時刻, spec.性別, "", "検証用サンプル顧客（--qa-seed）")).GetAwaiter().GetResult();
            // Only the entry with the father's name sets the ID. Matching by name works because
            // that name appears once in specs.
            if (spec.名前 == "検証家族 父") first = detail.CustomerId;
        }
        if (first is not null)
        {
            // Creates one reading session for the father with the "STANDARD" ruleset id, a
            // time-based cast label and blank remaining fields.
            provider.GetRequiredService<CreateReadingSessionUseCase>().ExecuteAsync(new CreateReadingSessionRequest(
                first, "STANDARD", "時間起卦", "", "", "", "", "")).GetAwaiter().GetResult();
        }

        var createAppointment = provider.GetRequiredService<CreateAppointmentUseCase>();
        // Appointments are scheduled from local midnight today. With day.AddHours(13), for
        // example, the first appointment is at 13:00 today.
        var day = DateTime.Now.Date;
        // Appointments reference customers by free-text name: one name is not registered and one
        // is the duplicated name. Name-based lookups such as ExportPrepSheet therefore meet a
        // unique match, no match and an ambiguous match.
        var appointmentSpecs = new (string 顧客, DateTime 日時, string メニュー)[]
        {
            ("検証家族 父", day.AddHours(13), "総合鑑定"),
            ("未登録 一郎", day.AddHours(15), "相性相談"),
            ("検証 重複", day.AddHours(17), "総合鑑定"),
            ("検証家族 母", day.AddDays(1).AddHours(10), "年運鑑定"),
        };
        foreach (var spec in appointmentSpecs)
        {
            // new DateTimeOffset on a local DateTime takes the machine's current UTC offset. Every
            // appointment gets the fee 10000, the status text 予約 and the same memo.
            createAppointment.ExecuteAsync(new CreateAppointmentRequest(
                spec.顧客, new DateTimeOffset(spec.日時), 10000, spec.メニュー, "予約", "検証用の予約メモ,セミコロン;含む")).GetAwaiter().GetResult();
        }
        // The counts come from the two spec arrays, not from anything read back from the stores.
        Console.WriteLine($"{specs.Length}件のサンプル顧客と{appointmentSpecs.Length}件の予約を作成しました。");
        return true;
    }

    // ---------- 流派比較レポートPDF（--export-ruleset-pdf） ----------

    public static bool ExportRuleSet(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("流派比較レポートPDF", outputDirectory, "ruleset-pdf-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        BaikaToolsSubject subject = SubjectOf(args);
        DateOnly baseDate = BaseDate(args);
        // Uses the catalog entry whose Id is USER_DEFINED as the base for the comparison
        // conditions. First throws if the catalog has no such entry.
        BaikaProfile profile = provider.GetRequiredService<BaikaRulesetCatalog>().GetAll().First(p => p.Id == "USER_DEFINED");
        // Builds one comparison entry per condition derived from that profile, all for the same
        // subject and base date.
        IReadOnlyList<BaikaRuleSetPdfEntry> profiles =BaikaRuleSetComparisonBuilder.Build(provider.GetRequiredService<BaikaReadingComposer>(), BaikaRuleSetComparisonBuilder.Conditions(profile), subject, baseDate);
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // Builds the subject line. A 1990-01-01 birth at 07:05 gives "1990年1月1日 7時05分生まれ・" plus
        // the gender label; an unknown time gives the noon note instead of the clock time.
        string birthConditions = $"{subject.Subject.BirthDate:yyyy年M月d日}{(subject.BirthTimeKnown ? subject.BirthJst.ToString(" H時mm分") : "（出生時刻不明・正午）")}生まれ・{RationaleLabels.GenderLabel(subject.Subject.Gender)}";
        // The trailing false is passed unchanged here and in every exporter request below.
        BaikaRuleSetPdfResult result = provider.GetRequiredService<IBaikaRuleSetPdfExporter>()
            .Export(new BaikaRuleSetPdfRequest(subject.Subject.DisplayName, birthConditions, baseDate, profiles, dir, professional, false));
        return Finish("ruleset-pdf-result.json", dir, result, result.OutputPath, result.Message);
    }

    // ---------- 家族相性マトリクスPDF（--export-family-pdf） ----------

    public static bool ExportFamily(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("家族相性マトリクスPDF", outputDirectory, "family-pdf-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // --family-count is clamped to 3 through 6, so 10 becomes 6 and 1 becomes 3. A missing or
        // unparsable value gives 6.
        int count = int.TryParse(Arg(args, "--family-count"), out int c) ? Math.Clamp(c, 3, 6) : 6;
        // Takes the first count customers among the first 100 in search order, with no further
        // selection.
        var people = LoadCustomers(provider, 100).Take(count).Select(PersonOf).ToList();
        // Fewer than three usable customers cannot fill a matrix. The refusal JSON keeps the same
        // shape as Guard's.
        if (people.Count < 3)
        {
            string message = $"家族相性マトリクスPDFには顧客が最低3名必要です（顧客DBで使える顧客は現在{people.Count}名です）。";
            WriteResultJson(dir, "family-pdf-result.json", new { OutputPath = "", PageCount = 0, Message = message });
            Console.Error.WriteLine(message);
            return false;
        }
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        FamilyMatrixPdfResult result = provider.GetRequiredService<IFamilyMatrixPdfExporter>()
            .Export(new FamilyMatrixPdfRequest("ご家族", people, BaikaProfilePresets.Standard, DateTime.Now, dir, professional, false));
        return Finish("family-pdf-result.json", dir, result, result.OutputPath, result.Message);
    }

    // ---------- メール鑑定パック（--export-mail-draft） ----------

    public static bool ExportMailDraft(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("メール鑑定パック", outputDirectory, "mail-draft-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // --chars is taken as given, with 1600 when it is missing or unparsable.
        int chars = int.TryParse(Arg(args, "--chars"), out int n) ? n : 1600;
        MailDraftBuilder.CategoryOption category = MailDraftBuilder.ResolveCategoryFromLoose(Arg(args, "--theme"));
        BaikaReadingDocument document = ComposeDocument(provider, args);
        // The narrative, disclaimer included, is shaped by MailDraftBuilder to the category and
        // target length. The draft's bounds and headings feed the result JSON.
        MailDraftBuilder.MailDraftResult draft = MailDraftBuilder.Build(ShellViewModel.BuildNarrativeText(document), category.Id, chars);
        MailTemplateSet template = provider.GetRequiredService<IMailTemplateStore>().Load();
        // Replaces both placeholders in each template part: {customerName} with the subject's name
        // and {category} with the resolved category label.
        string filled(string s) => s.Replace("{customerName}", document.Subject.DisplayName).Replace("{category}", category.Label);
        // The text file holds greeting, body, closing and disclaimer separated by blank lines. It
        // is written before the PDF, so it exists even when the PDF fails.
        File.WriteAllText(Path.Combine(dir, "mail-draft.txt"),
            $"{filled(template.Greeting)}\n\n{draft.Text}\n\n{filled(template.Closing)}\n\n{filled(template.Disclaimer)}", Encoding.UTF8);
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        MailReadingPdfResult pdf = provider.GetRequiredService<IMailReadingPdfExporter>()
            .Export(new MailReadingPdfRequest(document.Subject.DisplayName, category.Label, chars,
                draft.Text, filled(template.Greeting), filled(template.Closing), filled(template.Disclaimer), dir, professional, false));
        // WithinBounds is inclusive on both ends: with bounds 1500 and 1700, a draft of exactly
        // 1700 characters counts as within.
        WriteResultJson(dir, "mail-draft-result.json", new
        {
            Category = category.Label, TargetChars = chars, CharCount = draft.CharCount,
            LowerBound = draft.LowerBound, UpperBound = draft.UpperBound,
            WithinBounds = draft.CharCount >= draft.LowerBound && draft.CharCount <= draft.UpperBound,
            SectionCount = draft.UsedHeadings.Count, OutputPath = pdf.OutputPath, PageCount = pdf.PageCount
        });
        // Success depends only on the PDF path; the text draft does not count.
        if (!string.IsNullOrEmpty(pdf.OutputPath)) return true;
        Console.Error.WriteLine(pdf.Message); return false;
    }

    // ---------- 講師キットPDF（--export-lecturer-kit） ----------

    public static bool ExportLecturerKit(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("講師キットPDF", outputDirectory, "lecturer-kit-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // Only intermediate or 中級 select the intermediate level; anything else, including no
        // option, gives the beginner level.
        LecturerKitLevel level = (Arg(args, "--level") ?? "").Trim().ToLowerInvariant() is "intermediate" or "中級"
            ? LecturerKitLevel.Intermediate : LecturerKitLevel.Beginner;
        BaikaReadingDocument document = ComposeDocument(provider, args);
        // The worksheet is derived from the composed reading and the master data. Its masked and
        // total cell counts are reported in the result JSON.
        LecturerKitWorksheet worksheet = BaikaLecturerKitContentBuilder.Build(document, provider.GetRequiredService<IBaikaMasterProvider>(), level);
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        LecturerKitPdfResult result = provider.GetRequiredService<ILecturerKitPdfExporter>()
            .Export(worksheet.ToPdfRequest("教材用", document, level, dir, professional));
        WriteResultJson(dir, "lecturer-kit-result.json", new
        {
            Level = level.ToString(), MaskedCellCount = worksheet.MaskedCellCount, TotalCellCount = worksheet.TotalCellCount,
            result.OutputPath, result.PageCount, result.Message
        });
        if (!string.IsNullOrEmpty(result.OutputPath)) return true;
        Console.Error.WriteLine(result.Message); return false;
    }

    // ---------- フォローセンターPDF（--export-followup） ----------

    public static bool ExportFollowUp(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("フォローセンターPDF", outputDirectory, "followup-letter-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // --months is clamped to 1 through 3, and a missing value gives 1.
        int months = int.TryParse(Arg(args, "--months"), out int m) ? Math.Clamp(m, 1, 3) : 1;
        DateOnly today = DateOnly.FromDateTime(DateTime.Now);
        var composer = provider.GetRequiredService<BaikaReadingComposer>();
        // Follow-up detection covers at most the first 500 customers.
        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider, 500);
        var subjects = customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.BirthTime, c.Gender));
        // Detects events for every customer across the given number of months starting today.
        var events = BaikaFollowUpDetector.DetectAll(composer, subjects, today, months);
        // The dashboard JSON is written before the letter is made, so it exists even if the letter
        // export fails. ByKind counts events per kind: three events of two kinds give two keys.
        WriteResultJson(dir, "followup-dashboard-result.json", new
        {
            Today = today.ToString("yyyy-MM-dd"), Months = months, CustomerCount = customers.Count,
            EventCount = events.Count, ByKind = events.GroupBy(ev => ev.Kind).ToDictionary(g => g.Key, g => g.Count()), Events = events
        });
        MailTemplateSet template = provider.GetRequiredService<IMailTemplateStore>().Load();
        IFollowUpLetterPdfExporter exporter = provider.GetRequiredService<IFollowUpLetterPdfExporter>();
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        // The letter goes to the customer of the first detected event. With no events it goes to
        // the first customer, and with no customers target is null.
        CustomerListItemDto? target = events.Count > 0
            ? customers.FirstOrDefault(x => x.CustomerId == events[0].CustomerId) : customers.FirstOrDefault();
        FollowUpLetterPdfResult result;
        if (target is not null)
        {
            // Uses the detector's default profile, so the letter is built with the same ruleset
            // that found the events.
            BaikaProfile profile = BaikaFollowUpDetector.DefaultProfile;
            var subject = new ReadingSubject(target.DisplayName, target.CustomerId, target.BirthDate, target.Gender);
            // A missing birth time becomes noon, and the known flag is set from whether it was
            // stored.
            BaikaReadingDocument life = composer.ComposeLife(subject, target.BirthDate.ToDateTime(target.BirthTime ?? new TimeOnly(12, 0)), target.BirthTime is not null, profile);
            var snapshot = BaikaCockpitSnapshotBuilder.Build(composer, subject, life.Reading, today, profile);
            // The category placeholder is filled with a fixed label rather than a chosen theme.
            string filled(string s) => s.Replace("{customerName}", target.DisplayName).Replace("{category}", "今月のお便り");
            result = exporter.Export(new FollowUpLetterPdfRequest(
                target.CustomerId, target.DisplayName,
                BaikaSignedText.Period(snapshot.Year, "暦データの範囲外です。"),
                BaikaSignedText.Period(snapshot.Month, "暦データの範囲外です。"),
                $"{today:M月d日}　" + BaikaSignedText.Period(snapshot.Day, "暦データの範囲外です。"),
                events.Where(ev => ev.CustomerId == target.CustomerId).ToList(),
                filled(template.Greeting), filled(template.Closing), filled(template.Disclaimer), dir, professional, false));
        }
        else
        {
            // With no customers, a placeholder letter is still exported so the run produces a file
            // and a result.
            result = exporter.Export(new FollowUpLetterPdfRequest("", "（対象者なし）", "―", "―", "―",
                Array.Empty<FollowUpEvent>(), "現在、登録されている顧客がいません。", "顧客をご登録いただくと、転機の検出とお便りの作成ができます。", template.Disclaimer, dir, professional, false));
        }
        // The letter's own result goes to a second JSON, separate from the dashboard file written
        // above.
        WriteResultJson(dir, "followup-letter-result.json", result);
        if (!string.IsNullOrEmpty(result.OutputPath)) return true;
        Console.Error.WriteLine(result.Message); return false;
    }

    // ---------- 鑑定準備シートPDF（--export-prepsheet） ----------

    public static bool ExportPrepSheet(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("鑑定準備シートPDF", outputDirectory, "prepsheet-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // A missing or unparsable --date gives today; unlike BaseDate, there is no calendar range
        // check here.
        DateOnly target = ParseDate(Arg(args, "--date")) ?? DateOnly.FromDateTime(DateTime.Now);
        var composer = provider.GetRequiredService<BaikaReadingComposer>();
        provider.GetRequiredService<FortuneKit.Application.Practice.InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // Reads at most 2000 appointments and keeps those whose local-time date equals the target
        // date.
        var appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(2000).GetAwaiter().GetResult()
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == target).ToList();
        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider, 500);
        var sessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
        var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
        var inputs = appointments.Select(a =>
        {
            // Matches the appointment's trimmed name against display names exactly; the customer
            // names themselves are not trimmed.
            var matches = customers.Where(x => x.DisplayName == a.CustomerName.Trim()).ToList();
            // Only a single match links a customer. Zero or several matches leave it null, and the
            // several case is passed on as the last flag.
            CustomerListItemDto? customer = matches.Count == 1 ? matches[0] : null;
            var lookup = customer is null ? null : new PrepSheetContentBuilder.CustomerLookup(customer.CustomerId, customer.DisplayName, customer.BirthDate, customer.BirthTime, customer.Gender);
            // Asks for one session and takes it if present, so an unlinked appointment or a
            // customer with no sessions gives null.
            ReadingSessionDto? last = customer is null ? null : sessions.ExecuteAsync(customer.CustomerId, 1).GetAwaiter().GetResult().FirstOrDefault();
            // Takes the newest note by SavedAt; a customer with no notes gives null.
            CockpitNoteEntry? note = customer is null ? null : noteStore.Load(customer.CustomerId).OrderByDescending(nn => nn.SavedAt).FirstOrDefault();
            return PrepSheetContentBuilder.Build(composer, a, lookup, target, last, note, null, matches.Count > 1);
        }).ToList();
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        PrepSheetPdfResult result = provider.GetRequiredService<IPrepSheetPdfExporter>()
            .Export(new PrepSheetPdfRequest(target, inputs, dir, professional, false));
        // AppointmentCount is the number of appointments on the target date, one prep input each.
        WriteResultJson(dir, "prepsheet-result.json", new
        {
            TargetDate = target.ToString("yyyy-MM-dd"), AppointmentCount = appointments.Count,
            result.OutputPath, result.PageCount, result.Message
        });
        if (!string.IsNullOrEmpty(result.OutputPath)) return true;
        Console.Error.WriteLine(result.Message); return false;
    }

    // ---------- SNS投稿素材スタジオ（--export-sns） ----------

    public static bool ExportSns(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("SNS投稿素材スタジオ", outputDirectory, "sns-export-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // Reads --date through BaseDate, so a date outside the calendar range is replaced by
        // today.
        DateOnly date = BaseDate(args, "--date");
        // The flag must appear exactly as --week. Contains compares ordinally, so --Week or
        // --week=true do not enable week mode.
        bool weekMode = args.Contains("--week");
        string template = OptionOr(Arg(args, "--template"), "1");
        string size = OptionOr(Arg(args, "--size"), "square");
        string color = OptionOr(Arg(args, "--color"), "white");
        // The value all expands to every template kind. Otherwise the number or alias selects one,
        // and any unknown value gives TodayCast.
        var templates = template == "all"
            ? Enum.GetValues<SnsCardTemplateKind>().ToList()
            : new List<SnsCardTemplateKind> { template switch { "2" or "tiyong" or "ti-yong" => SnsCardTemplateKind.TiYong, "3" or "trigram" or "bagua" => SnsCardTemplateKind.TrigramImage, _ => SnsCardTemplateKind.TodayCast } };
        // all gives every size; portrait, tate or 縦長 give the vertical size, and anything else
        // gives square.
        var sizes = size == "all"
            ? Enum.GetValues<SnsCardSizeKind>().ToList()
            : new List<SnsCardSizeKind> { size is "portrait" or "tate" or "縦長" ? SnsCardSizeKind.Portrait : SnsCardSizeKind.Square };
        // all gives every theme; sumi or kinari aliases pick those themes, and anything else gives
        // white.
        var colors = color == "all"
            ? Enum.GetValues<SnsCardColorThemeKind>().ToList()
            : new List<SnsCardColorThemeKind> { color switch { "sumi" or "墨" => SnsCardColorThemeKind.Sumi, "kinari" or "生成り" => SnsCardColorThemeKind.Kinari, _ => SnsCardColorThemeKind.White } };
        BaikaProfile profile = ProfileOf(args);
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        var exporter = provider.GetRequiredService<ISnsCardImageExporter>();
        var results = new List<SnsCardExportResult>();
        // Exports every combination: two templates, one size and three colors make six requests.
        // In week mode each request adds whatever list ExportWeek returns.
        foreach (var tpl in templates)
            foreach (var sz in sizes)
                foreach (var col in colors)
        {
            var request = new SnsCardExportRequest(tpl, profile, date, sz, col, professional, dir);
            results.AddRange(weekMode ? exporter.ExportWeek(request) : new[] { exporter.Export(request) });
        }
        // DistinctFileCount counts unique paths, so it is lower than Count when exports end up
        // with the same path.
        WriteResultJson(dir, "sns-export-result.json", new
        {
            Templates = templates.Select(x => x.ToString()), Sizes = sizes.Select(x => x.ToString()), Colors = colors.Select(x => x.ToString()),
            Week = weekMode, Count = results.Count, DistinctFileCount = results.Select(r => r.OutputPath).Distinct().Count(), Files = results
        });
        // Succeeds only if something was exported and every result has a path. Unlike the other
        // tools, this one prints no message on failure.
        return results.Count > 0 && results.All(r => !string.IsNullOrEmpty(r.OutputPath));
    }

    // ---------- 月運深掘りレポートPDF（--export-monthly-pdf） ----------

    public static bool ExportMonthly(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("月運深掘りレポートPDF", outputDirectory, "monthly-deep-report-pdf-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // --year is used as given, defaulting to the current year.
        int year = int.TryParse(Arg(args, "--year"), out int y) ? y : DateTime.Now.Year;
        BaikaToolsSubject subject = SubjectOf(args);
        BaikaMonthlyDeepData data = BaikaMonthlyDeepBuilder.Build(
            provider.GetRequiredService<BaikaReadingComposer>(), subject.Subject, subject.BirthJst, subject.BirthTimeKnown, year, ProfileOf(args));
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        BaikaMonthlyDeepReportPdfResult result = provider.GetRequiredService<IBaikaMonthlyDeepReportPdfExporter>()
            .Export(new BaikaMonthlyDeepReportPdfRequest(subject.Subject.DisplayName, year, data, dir, professional, false));
        return Finish("monthly-deep-report-pdf-result.json", dir, result, result.OutputPath, result.Message);
    }

    // ---------- 鑑定文のテキスト/RTF書き出し（--export-text） ----------

    public static bool ExportTextReport(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("鑑定文のテキスト/RTF書き出し", outputDirectory, "text-export-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // Only rtf or word select RTF; anything else, including no option, gives plain text.
        TextReportFormat format = (Arg(args, "--format") ?? "").Trim().ToLowerInvariant() is "rtf" or "word"
            ? TextReportFormat.Rtf : TextReportFormat.Txt;
        BaikaReadingDocument document = ComposeDocument(provider, args);
        // Builds a detailed PDF request only to take its summary lines, which go into the text or
        // RTF report.
        IReadOnlyList<ReadingLineDto> summary = BaikaPdfRequestFactory.FromReading(document, document.SubjectKey, ReportExportKind.Detailed, dir, null).SummaryLines;
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        TextReportExportResult result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(
            document.Subject.DisplayName, "梅花心易鑑定", document.Cast.ProfileDisplayName,
            ShellViewModel.BuildNarrativeText(document), summary, dir, format, professional));
        WriteResultJson(dir, "text-export-result.json", new
        {
            Format = format.ToString(), result.OutputPath, result.BytesWritten, result.Message
        });
        if (!string.IsNullOrEmpty(result.OutputPath)) return true;
        Console.Error.WriteLine(result.Message); return false;
    }

    // ---------- 予約のカレンダー書き出し（--export-ics） ----------

    public static bool ExportIcs(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("予約のカレンダー書き出し（.ics）", outputDirectory, "ics-export-result.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // The window starts at --from or today.
        DateOnly from = ParseDate(Arg(args, "--from")) ?? DateOnly.FromDateTime(DateTime.Now);
        // --days is raised to at least 1, so 0 or -5 become 1. A missing value gives 30.
        int days = int.TryParse(Arg(args, "--days"), out int d) ? Math.Max(d, 1) : 30;
        provider.GetRequiredService<FortuneKit.Application.Practice.InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // Up to 5000 appointments are handed to the exporter together with the window start and
        // length.
        IReadOnlyList<AppointmentDto> appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();
        IcsExportResult result = provider.GetRequiredService<IIcsExporter>().Export(new IcsExportRequest(appointments, from, days, dir));
        WriteResultJson(dir, "ics-export-result.json", new
        {
            FromDate = from.ToString("yyyy-MM-dd"), Days = days, result.EventCount, result.OutputPath, result.Message
        });
        if (!string.IsNullOrEmpty(result.OutputPath)) return true;
        Console.Error.WriteLine(result.Message); return false;
    }

    // ---------- 一括量産（--export-batch） ----------

    public static bool ExportBatch(IServiceProvider provider, string outputDirectory, string[] args)
    {
        if (!Guard("一括量産", outputDirectory, "batch-summary.json")) return false;
        string dir = PrepareOutput(outputDirectory);
        // The kinds to produce are parsed from --kinds.
        IReadOnlyList<PremiumBatchKind> kinds = PremiumBatchKinds.Parse(Arg(args, "--kinds"));
        // Captured once, so every customer's Diff reading and the default year use the same
        // moment.
        DateTime referenceNow = DateTime.Now;
        int year = int.TryParse(Arg(args, "--year"), out int yearArg) ? yearArg : referenceNow.Year;
        string? idList = Arg(args, "--ids");
        // --ids is split on commas, trimmed and stripped of empty parts, so "a, ,b" gives a and b.
        // A missing or blank value means no ID filter.
        List<string>? ids = string.IsNullOrWhiteSpace(idList) ? null : idList.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList();
        // Only the first 500 customers are considered for the batch.
        IReadOnlyList<CustomerListItemDto> customers = LoadCustomers(provider, 500);
        // The planner splits customers into targets and skipped names, and both are reported in
        // the summary.
        var selection = PremiumBatchPlanner.SelectTargets(
            customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)), ids);
        // ToDictionary throws if two customers share an ID. Every target ID comes from this same
        // list, so the lookup below finds it.
        Dictionary<string, CustomerListItemDto> byId = customers.ToDictionary(c => c.CustomerId);
        BaikaProfile profile = BaikaFollowUpDetector.DefaultProfile;
        BaikaReadingComposer composer = provider.GetRequiredService<BaikaReadingComposer>();
        PractitionerProfile professional = provider.GetRequiredService<IPractitionerProfileStore>().Load();
        IBaikaTechoPdfExporter techoExporter = provider.GetRequiredService<IBaikaTechoPdfExporter>();
        IBaikaDiffPdfExporter diffExporter = provider.GetRequiredService<IBaikaDiffPdfExporter>();
        IBaikaMonthlyDeepReportPdfExporter monthlyExporter = provider.GetRequiredService<IBaikaMonthlyDeepReportPdfExporter>();
        ICastHistoryStore historyStore = provider.GetRequiredService<ICastHistoryStore>();
        var files = new List<object>();
        var failed = new List<object>();
        foreach (PremiumBatchTarget target in selection.Targets)
        {
            // The folder name combines display name and ID, passed through MakeSafeFileName, so
            // two customers with the same name still get separate folders.
            string customerDir = Path.Combine(dir, SafeFolderName(target.DisplayName + "_" + target.CustomerId));
            Directory.CreateDirectory(customerDir);
            TimeOnly? birthTime = byId[target.CustomerId].BirthTime;
            ReadingSubject subject = new(target.DisplayName, target.CustomerId, target.BirthDate, target.Gender);
            // A missing birth time becomes noon, and the known flag records that it was missing.
            BaikaToolsSubject toolsSubject = new(subject, target.BirthDate.ToDateTime(birthTime ?? new TimeOnly(12, 0)), birthTime is not null);
            foreach (PremiumBatchKind kind in kinds)
            {
                // Each kind runs in its own try, so a failure for one kind or customer is recorded
                // in failed and the batch continues.
                try
                {
                    switch (kind)
                    {
                        case PremiumBatchKind.Techo:
                            {
                                BaikaTechoPdfResult tr = techoExporter.Export(new BaikaTechoPdfRequest(target.DisplayName, year, toolsSubject, profile, customerDir, professional, false));
                                files.Add(new { target.CustomerId, target.DisplayName, Kind = "techo", tr.OutputPath, tr.PageCount });
                                break;
                            }
                        case PremiumBatchKind.Diff:
                            {
                                // Composes a reading for the shared reference moment with an empty
                                // question.
                                BaikaReadingDocument now = composer.Compose(new BaikaReadingRequest(subject, "", CastInput.FromTime(referenceNow), profile, null));
                                BaikaCastHistoryEntry current = BaikaDiffBuilder.ToEntry(target.CustomerId, now);
                                List<BaikaCastHistoryEntry> history = historyStore.Load(target.CustomerId).ToList();
                                // The current entry is appended only when its EntryId is not
                                // already in the stored history, so it never appears twice.
                                if (history.All(e => e.EntryId != current.EntryId)) history.Add(current);
                                // Passes 1900-01-01 as the date and the full history with its
                                // flags unchanged.
                                BaikaDiffPdfResult diffR = diffExporter.Export(new BaikaDiffPdfRequest(target.DisplayName, new DateOnly(1900, 1, 1), history, false, customerDir, professional, false));
                                files.Add(new { target.CustomerId, target.DisplayName, Kind = "diff", diffR.OutputPath, diffR.PageCount });
                                break;
                            }
                        case PremiumBatchKind.Monthly:
                            {
                                // Uses the same default profile and year as the other kinds, with
                                // the birth moment derived above.
                                BaikaMonthlyDeepData monthly = BaikaMonthlyDeepBuilder.Build(composer, subject, toolsSubject.BirthJst, toolsSubject.BirthTimeKnown, year, profile);
                                BaikaMonthlyDeepReportPdfResult mr = monthlyExporter.Export(new BaikaMonthlyDeepReportPdfRequest(target.DisplayName, year, monthly, customerDir, professional, false));
                                files.Add(new { target.CustomerId, target.DisplayName, Kind = "monthly", mr.OutputPath, mr.PageCount });
                                break;
                            }
                    }
                }
                catch (Exception ex) { failed.Add(new { target.CustomerId, target.DisplayName, Kind = kind.ToString(), Error = ex.Message }); }
            }
        }
        // The summary records counts and lists for generated files, errors and skipped names, and
        // it is written even when nothing was generated.
        WriteResultJson(dir, "batch-summary.json", new { Year = year, Kinds = kinds.Select(k => k.ToString()).ToList(), CustomerCount = customers.Count, TargetCount = selection.Targets.Count, SkippedCount = selection.SkippedNames.Count, selection.SkippedNames, GeneratedCount = files.Count, ErrorCount = failed.Count, Generated = files, Errors = failed });
            // An empty target list is reported on standard error, but the batch still counts as
            // run.
            if (selection.Targets.Count == 0) Console.Error.WriteLine("一括量産の対象0件です（有効な生年月日を持つ顧客が見つかりませんでした）。");
        // Returns true regardless of per-item errors; failures are visible only in the summary's
        // Errors list.
        return true;
    }

    /// <summary>
    /// Customer folder names go through the PDF library's file-name cleaner.
    /// </summary>
    private static string SafeFolderName(string name) => PdfReportComponents.MakeSafeFileName(name);

    // ------- 補助 -------
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>--template／--size／--color の値を小文字にそろえる。空なら既定値。</summary>
    internal static string OptionOr(string? v, string fallback) => string.IsNullOrWhiteSpace(v) ? fallback : v.Trim().ToLowerInvariant();
}
