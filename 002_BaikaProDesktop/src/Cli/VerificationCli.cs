/*
 * Runs headless checks and sample exports against the ShellViewModel resolved from the service
 * provider, writing JSON, PNG or text results to given paths. The entry points share one pattern:
 * PrepareShell fills the intake fields with fixed sample values and recomputes the chart, then the
 * shell's commands are driven synchronously and their visible state is read back. RunSelfTest
 * compares reference casts from BaikaReadingComposer and live shell output against fixed
 * expectations. It restores activation, screen and display name afterwards, while other intake
 * fields keep the sample values. RenderUi must call ApplyScreen before MainWindow renders, and
 * BindingAudit then walks the rendered window for failed bindings.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Rulesets;
using FortuneKit.Domain;
using FortuneKit.Licensing;
using Microsoft.Extensions.DependencyInjection;
using BaikaPro.Presentation.ViewModels;
using FortuneKit.Data.Sqlite;

namespace BaikaPro.Desktop.Cli;

/// <summary>Headless verification harness. Every check is a named equality with PASS/FAIL.</summary>
internal static class VerificationCli
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    /// <summary>
    /// Default cast moment shared by the golden G-NOW checks and by PrepareShell when no castAt
    /// override parses, so the screen-path checks expect the same hexagrams as the golden cast.
    /// </summary>
    private static readonly DateTime SampleCastAt = new(2026, 10, 19, 14, 30, 0);

    /// <summary>
    /// Only checked for its header marker and hashed into the self-test payload; nothing here
    /// parses or uses it as a key.
    /// </summary>
    private const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAESO4LPcSjWSWPvWjUnDBGazfQF7Zc\nFohz0EH3tnY0DNmDxri8Imhjlho1NaUfj0kV+yJbgOK/MhBWScRGwqsAxQ==\n-----END PUBLIC KEY-----\n";

    /// <summary>
    /// One PASS/FAIL row; Expected and Actual are kept as strings so every row serializes uniformly
    /// into the payload's Checks list.
    /// </summary>
    private sealed record Check(string Name, string Expected, string Actual, bool Pass);

    /// <summary>
    /// Writes a single indented JSON report to path whose Result is PASS only when every recorded
    /// check passed, including those added by ProbeTrialInputWindow.
    /// </summary>
    public static void RunSelfTest(IServiceProvider provider, string path)
    {
        // Resolving to a full path first lets GetDirectoryName return a folder even for a bare
        // file name; an empty path throws here.
        var outPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(outPath)!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        var composer = provider.GetRequiredService<BaikaReadingComposer>();
        var dataOptions = BaikaAppPlatform.CreateDataOptions();

        // Counts only screens outside the premium-only set, e.g. 25 enum values with 5
        // premium-only gives 20, which the later check expects.
        var allScreenCount = Enum.GetValues<AppScreen>().Length - AppScreenPolicy.PremiumOnlyScreens.Count;
        var profile = BaikaProfilePresets.Standard;
        var checks = new List<Check>();
        // Static object.Equals compares boxed values, so both sides must share a runtime type: an
        // int 7 against a long 7 records FAIL even though both print "7".
        void Eq(string name, object expected, object actual) =>
            checks.Add(new Check(name, expected.ToString() ?? "", actual.ToString() ?? "", Equals(expected, actual)));

        // Time-based cast with no birth data, gender Unknown and an empty question, so the result
        // depends only on the moment and the Standard profile.
        BaikaReadingDocument Time(string name, DateTime jst) => composer.Compose(new BaikaReadingRequest(
            new ReadingSubject(name, null, null, Gender.Unknown), "", CastInput.FromTime(jst), profile));

        // ---------------------------------------------------------------- Goldens & paths
        var golden = Time("ゴールデン検証", SampleCastAt);
        // Fixed expectations for the shared default moment; any change to the casting rules shows
        // up as FAIL rows with expected and actual side by side.
        Eq("G-NOW 年支数(午)", 7, golden.Cast.YearNo);
        Eq("G-NOW 月", 9, golden.Cast.MonthNo);
        Eq("G-NOW 日", 9, golden.Cast.DayNo);
        Eq("G-NOW 時支数(未)", 8, golden.Cast.HourNo);
        Eq("G-NOW 上卦数", 1, golden.Cast.UpperNo);
        Eq("G-NOW 下卦数", 1, golden.Cast.LowerNo);
        Eq("G-NOW 動爻", 3, golden.Cast.MovingLine);
        Eq("G-NOW 本卦", "乾為天", golden.Hexagrams.Primary.Name);
        Eq("G-NOW 変卦", "天沢履", golden.Hexagrams.Changed.Name);

        // Second golden cast, chosen so the lunar label carries the leap marker; the month check
        // expects the leap month to use the same number as the regular month.
        var leap = Time("閏二月", new DateTime(2023, 4, 1, 10, 0, 0));
        Eq("G2 旧暦ラベルに閏を含む", true, leap.Cast.LunarLabel.Contains('閏'));
        Eq("G2 年支数(卯)", 4, leap.Cast.YearNo);
        Eq("G2 月(閏は本月と同数)", 2, leap.Cast.MonthNo);
        Eq("G2 日", 11, leap.Cast.DayNo);
        Eq("G2 上卦数", 1, leap.Cast.UpperNo);
        Eq("G2 下卦数", 7, leap.Cast.LowerNo);
        Eq("G2 動爻", 5, leap.Cast.MovingLine);
        Eq("G2 本卦", "天山遯", leap.Hexagrams.Primary.Name);
        Eq("G2 互卦", "天風姤", leap.Hexagrams.Mutual.Name);
        Eq("G2 変卦", "火山旅", leap.Hexagrams.Changed.Name);
        Eq("G2 体用", TiYongRelation.TiShengYong, leap.Reading.Analysis.TiYong.Relation);

        // Third golden cast, checking a different primary, mutual and changed hexagram set and a
        // different TiYong relation.
        var normal = Time("通常", new DateTime(2026, 7, 20, 10, 10, 0));
        Eq("G1 本卦", "雷沢帰妹", normal.Hexagrams.Primary.Name);
        Eq("G1 互卦", "水火既済", normal.Hexagrams.Mutual.Name);
        Eq("G1 変卦", "震為雷", normal.Hexagrams.Changed.Name);
        Eq("G1 体用", TiYongRelation.YongKeTi, normal.Reading.Analysis.TiYong.Relation);

        // ---------------------------------------------------------------- Live shell render paths
        var hadActivation = shell.IsActivated;
        // Snapshot of the three shell values that the finally block puts back, so the shared shell
        // leaves the self-test in its prior activation and screen state.
        var originalScreen = shell.SelectedScreen;
        var originalName = shell.IntakeDisplayName;
        object shellSnapshot;
        object trialInput;
        try
        {
            // Activation is forced before PrepareShell so the full edition's screens and rule sets
            // are in effect while the render paths are read.
            shell.IsActivated = true;
            PrepareShell(shell, trial: false, birth: null, name: null, ruleset: null, castAt: null);

            // A null presenter yields an empty name here, so the check records FAIL rather than
            // throwing.
            Eq("画面経路 本卦=乾為天", "乾為天", shell.Presenter?.Hexagrams.Primary.Name ?? "");
            Eq("画面経路 変卦=天沢履", "天沢履", shell.Presenter?.Hexagrams.Changed.Name ?? "");
            // Null presenter counts as 0 steps, which fails the at-least-10 rule.
            Eq("画面経路 根拠ステップ数>=10", true, (shell.Presenter?.RationaleSteps.Count ?? 0) >= 10);
            // The pattern match skips the SVG builder when there is no presenter; the
            // 200-character floor rejects a near-empty SVG shell.
            Eq("3卦図SVGが生成される", true,
                shell.Presenter is { } svgPresenter &&
                BaikaChartSvgBuilder.ThreeHexagramSvg(svgPresenter).Length > 200);
            Eq("五行生剋図SVGが生成される", true,
                shell.Presenter is { } elementPresenter &&
                BaikaChartSvgBuilder.TiYongElementSvg(elementPresenter).Length > 200);
            Eq("流派比較の行数>=6", true, shell.RuleSetComparisonRows.Count >= 6);
            Eq("流月グラフSVGが生成される", true, !string.IsNullOrWhiteSpace(shell.FortuneMonthlySvg));
            Eq("流月 12か月分", 12, shell.MonthlyFortunes.Count);

            // Recasts through the command path, then requires at least 10 rationale steps and
            // exactly three hexagram cards.
            shell.CastNowCommand.Execute(null);
            Eq("CastNow で三卦図と根拠が出る", true,
                shell.Presenter is { } p && p.RationaleSteps.Count >= 10 && p.HexagramCards.Count == 3);

            // Captured while the shell is still activated, after CastNow, so NowCast and the
            // preview reflect that recast.
            shellSnapshot = new
            {
                ProductName = shell.ProductName,
                CurrentScreenTitle = shell.CurrentScreenTitle,
                LicenseState = shell.LicenseState,
                NavCount = shell.NavItems.Count,
                RuleSetCount = shell.RuleSets.Count,
                CustomerCount = shell.Customers.Count,
                DiagnosticsCount = shell.DiagnosticsLines.Count,
                RecommendedAiMode = shell.RecommendedAiMode,
                NowCast = shell.NowCastSummary,
                ReadingLength = (shell.PreviewText ?? string.Empty).Length,
                ReadingSectionCount = (shell.PreviewText ?? string.Empty).Split('【').Length - 1,
            };
            // Runs inside this try so that, after the probe's own finally restores its values,
            // this finally still restores activation and screen.
            trialInput = ProbeTrialInputWindow(shell, checks);
        }
        finally
        {
            // Restored in this order: activation first, then the screen, then the name.
            shell.IsActivated = hadActivation;
            shell.SelectedScreen = originalScreen;
            shell.IntakeDisplayName = originalName;
        }

        // Depends only on the enum and the premium-only policy, so it is evaluated outside the
        // shell block.
        Eq("画面数=20", 20, allScreenCount);
        // Only the header text is checked; the key material is neither parsed nor validated.
        Eq("公開鍵が埋め込まれている", true,
            LicensePublicKeyPem.Contains("BEGIN PUBLIC KEY", StringComparison.Ordinal));
        Eq("バックアップMagic", "BAIKA_BACKUP_V1", BaikaAppPlatform.BackupFormat.Magic);

        // With no checks, All would return true; here the list is never empty because the golden
        // checks always run.
        var payload = new
        {
            Result = checks.All(c => c.Pass) ? "PASS" : "FAIL",
            GoldenPassCount = checks.Count(c => c.Pass),
            GoldenTotalCount = checks.Count,
            Checks = checks,
            ProductName = "梅花心易プロプレミアム鑑定ソフト",
            AppDataFolder = "BaikaPro",
            LocalAppDataRoot = BaikaAppPlatform.LocalAppDataRoot,
            DatabasePath = dataOptions.DatabasePath,
            BackupMagic = BaikaAppPlatform.BackupFormat.Magic,
            PublicKeySha256 = Convert.ToHexString(
                SHA256.HashData(Encoding.UTF8.GetBytes(LicensePublicKeyPem))),
            ScreenCount = allScreenCount,
            IsActivatedAtStartup = hadActivation,
            Shell = shellSnapshot,
            Trial = trialInput,
        };

        // UTF8Encoding(true) writes a byte-order mark before the JSON.
        File.WriteAllText(outPath, JsonSerializer.Serialize(payload, Json), new UTF8Encoding(true));
    }

    /// <summary>体験版の入力ウィンドウ、起卦法の固定、ナビの絞り込みを画面状態として確認する。</summary>
    private static object ProbeTrialInputWindow(
        ShellViewModel shell,
        List<Check> checks)
    {
        // priorBirthDate holds the intake birth-date text, which is written back in finally.
        var wasActivated = shell.IsActivated;
        var priorBirthDate = shell.IntakeBirthDateText;
        var priorScreen = shell.SelectedScreen;
        try
        {
            // The counts below are read immediately after switching to trial, so they reflect
            // whatever lists the shell exposes in that mode.
            shell.IsActivated = false;
            var trialNavCount = shell.NavItems.Count;
            var trialNavOrder = string.Join("/", shell.NavItems.Select(n => n.Screen));
            var trialRuleSetCount = shell.RuleSets.Count;
            var trialMethodCount = shell.CastMethodOptions.Count;
            var productName = shell.ProductName;
            var trialLocked = shell.IsLocked;

            // ウィンドウ外はプレゼンターを変えず、拒否理由を示す。
            var oldPresenter = shell.Presenter;
            // Cleared first so a stale message cannot satisfy the rejection comparison.
            shell.StatusMessage = null;
            // Uses the first day after WindowEnd. The check relies on the setter evaluating the
            // text and either recomputing or rejecting it.
            shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
            // Passes only when the very same presenter instance survives, meaning no new chart was
            // built.
            var outsideKeptChart = ReferenceEquals(shell.Presenter, oldPresenter);
            var outsideExplained =
                shell.StatusMessage == TrialInputPolicy.OutOfRangeMessage;

            // ウィンドウ内は算出される。
            shell.StatusMessage = null;
            // Uses WindowStart itself, so the start boundary must be inclusive for the check to
            // pass.
            shell.IntakeBirthDateText = TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
            // A null presenter makes the comparison false, so a missing chart fails this check.
            var inWindowComputed =
                shell.Presenter?.Document.Subject.BirthDate == TrialInputPolicy.WindowStart;

            // Rows are built directly instead of via Eq because the expected values are fixed
            // strings.
            checks.Add(new Check("体験版: 流派が1つに固定", "1",
                trialRuleSetCount.ToString(), trialRuleSetCount == 1));
            checks.Add(new Check("体験版: 起卦法は時間起卦のみ", "1",
                trialMethodCount.ToString(), trialMethodCount == 1));
            checks.Add(new Check("体験版: ウィンドウ外の生年月日は拒否", "True",
                outsideKeptChart.ToString(), outsideKeptChart));
            checks.Add(new Check("体験版: 拒否理由が案内される", "True",
                outsideExplained.ToString(), outsideExplained));
            checks.Add(new Check("体験版: ウィンドウ内は算出される", "True",
                inWindowComputed.ToString(), inWindowComputed));
            // Trial navigation must show fewer than 18 entries; the threshold is the literal here,
            // not derived from the full nav.
            checks.Add(new Check("体験版: ナビが絞られる(<製品版)", "True",
                (trialNavCount < 18).ToString(), trialNavCount < 18));

            // TrialNotice is read while still in trial mode, before finally reactivates the shell.
            return new
            {
                ProductName = productName,
                IsLocked = trialLocked,
                NavCount = trialNavCount,
                NavScreens = trialNavOrder,
                RuleSetCount = trialRuleSetCount,
                CastMethodCount = trialMethodCount,
                Window = $"{TrialInputPolicy.WindowStart:yyyy/MM/dd}〜{TrialInputPolicy.WindowEnd:yyyy/MM/dd}",
                RejectsOutOfRange = outsideKeptChart,
                RejectMessageShown = outsideExplained,
                AcceptsInRange = inWindowComputed,
                TrialNotice = shell.TrialNotice,
            };
        }
        finally
        {
            // The birth text is restored while the shell is still in trial mode, before activation
            // and screen are put back.
            shell.IntakeBirthDateText = priorBirthDate;
            shell.IsActivated = wasActivated;
            shell.SelectedScreen = priorScreen;
        }
    }

    /// <summary>サンプル PDF を指定フォルダへ書き出し、結果を JSON に記録する。</summary>
    public static bool ExportSamplePdf(
        IServiceProvider provider,
        string outputDirectory,
        string kindText,
        bool trial)
    {
        var folder = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(folder);
        // A null kind becomes "standard" and any unrecognized text also falls to "standard"; e.g.
        // " Summary " trims and lowercases to "summary". Japanese aliases are unaffected by
        // lowercasing.
        var kind = (kindText ?? "standard").Trim().ToLowerInvariant() switch
        {
            "summary" or "要約" => "summary",
            "cast-detail" or "castdetail" or "起卦詳解" => "cast-detail",
            "相性" or "compatibility" => "compatibility",
            "一生" or "lifetime" or "一生鑑定書" => "lifetime",
            _ => "standard",
        };

        // 一生鑑定書はプロプレミアム版以外では出力せず、結果ファイルだけを記録する。
        if (kind == "lifetime" && !AppEdition.IsPremium)
        {
            // For example, a trial request yields "sample-lifetime-trial-pdf-result.json" with an
            // empty CreatedFiles list.
            var markerPath = Path.Combine(folder, "sample-lifetime" + (trial ? "-trial" : "") + "-pdf-result.json");
            File.WriteAllText(
                markerPath,
                JsonSerializer.Serialize(
                    new
                    {
                        Kind = kind,
                        Trial = trial,
                        CreatedFiles = Array.Empty<string>(),
                        Message = "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。",
                    },
                    new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }),
                new UTF8Encoding(true));
            // False signals that no lifetime PDF was produced in this edition.
            return false;
        }

        var shell = provider.GetRequiredService<ShellViewModel>();
        // In trial mode PrepareShell leaves the sample person out and deactivates the shell, so
        // trial limits apply to the export.
        PrepareShell(shell, trial, null, null, null, null);

        // Directs the export into the target folder without a prompt.
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = folder;
        // Optional design-theme override from the environment; unset or empty leaves the current
        // theme.
        var qaDesignTheme = Environment.GetEnvironmentVariable("BAIKA_QA_DESIGN_THEME");
        if (!string.IsNullOrEmpty(qaDesignTheme))
        {
            shell.SelectedDesignThemeId = qaDesignTheme;
        }
        // The compatibility report needs two customers and a computed compatibility result before
        // export.
        if (kind == "compatibility")
        {
            SetupCompatibilitySample(shell);
            shell.ExecuteCompatibilityCommand.Execute(null);
        }
        else
        {
            // Runs the async command on a pool thread and blocks until it finishes, so the export
            // below sees the finished reading.
            Task.Run(() => shell.ExecuteReadingCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        }

        // Snapshot of existing PDFs so only new paths count as written; a file overwritten under
        // an existing name is not listed.
        var existing = Directory.EnumerateFiles(folder, "*.pdf").ToHashSet();
        Task.Run(() => shell.ExportPdfReportCommand.ExecuteAsync(kind)).GetAwaiter().GetResult();
        var written = Directory.EnumerateFiles(folder, "*.pdf")
            .Where(f => !existing.Contains(f)).ToList();

        var result = new
        {
            Kind = kind,
            Trial = trial,
            PdfStatusMessage = shell.PdfStatusMessage,
            StatusMessage = shell.StatusMessage,
            OutputDirectory = folder,
            CreatedFiles = written,
            CreatedBytes = written.Select(f => new FileInfo(f).Length).ToList(),
            ChartComputed = shell.LastDocument is not null,
            CompatibilityComputed = shell.LastCompatibility is not null,
        };
        // For example, kind cast-detail in trial writes
        // "sample-cast-detail-trial-pdf-result.json".
        var resultPath = Path.Combine(folder, $"sample-{kind}{(trial ? "-trial" : "")}-pdf-result.json");
        File.WriteAllText(resultPath, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
        // Every non-lifetime kind returns true even if nothing was written; lifetime returns true
        // only when a new PDF appeared.
        return kind != "lifetime" || written.Count > 0;
    }

    /// <summary>
    /// Each call adds two more customers. The value read after each create is whatever the create
    /// command leaves in SelectedCustomer, taken as the new entry.
    /// </summary>
    private static void SetupCompatibilitySample(ShellViewModel shell)
    {
        shell.NewCustomerDisplayName = "サンプル 花子";
        shell.NewCustomerBirthDateText = "1990/01/01";
        shell.NewCustomerBirthTimeText = "12:00";
        shell.NewCustomerGenderText = "女";
        shell.CreateCustomerCommand.Execute(null);
        var customerA = shell.SelectedCustomer;
        shell.NewCustomerDisplayName = "サンプル 太郎";
        shell.NewCustomerBirthDateText = "1988/02/02";
        shell.NewCustomerBirthTimeText = "12:00";
        shell.NewCustomerGenderText = "男";
        shell.CreateCustomerCommand.Execute(null);
        var customerB = shell.SelectedCustomer;
        // The first created customer becomes side A and the second side B.
        shell.SelectedCustomer = customerA;
        shell.SelectedCompatibilityCustomerB = customerB;
    }

    /// <summary>鑑定画面で既定サンプルになるはずの入力を準備する。</summary>
    private static void PrepareShell(
        ShellViewModel shell,
        bool trial,
        string? birth,
        string? name,
        string? ruleset,
        string? castAt)
    {
        // Activation follows the trial flag, so every caller gets a definite edition state before
        // recomputing.
        shell.IsActivated = !trial;

        // Trial runs keep the existing intake person, so trial birth-date limits are not bypassed
        // by the sample values.
        if (!trial)
        {
            shell.IntakeDisplayName = "サンプル 花子";
            shell.IntakeGenderText = "女";
            shell.IntakeBirthDateText = "1990/01/01";
            shell.IntakeBirthTimeText = "12:00";
        }

        // Turning off "now" makes the cast use the fixed date and time fields set below.
        shell.IntakeUseNow = false;
        shell.IntakeQuestion = "仕事の進め方について";
        var at = SampleCastAt;
        // An unparsable override silently falls back to the default moment; parsing uses the
        // current culture.
        if (!string.IsNullOrWhiteSpace(castAt) &&
            DateTime.TryParse(castAt.Trim(), out var customCastAt))
        {
            at = customCastAt;
        }
        // The moment is split into date and time text, dropping seconds.
        shell.IntakeCastDateText = at.ToString("yyyy/MM/dd");
        shell.IntakeCastTimeText = at.ToString("HH:mm");
        if (!string.IsNullOrWhiteSpace(ruleset))
        {
            var wanted = ruleset.Trim();
            // First rule set whose id matches case-insensitively or whose display name contains
            // the text; no match leaves the current selection.
            var match = shell.RuleSets.FirstOrDefault(r =>
                string.Equals(r.RuleSetId, wanted, StringComparison.OrdinalIgnoreCase) ||
                r.DisplayName.Contains(wanted, StringComparison.OrdinalIgnoreCase));
            if (match is not null)
            {
                shell.SelectedRuleSetId = match.RuleSetId;
            }
        }
        // Name and birth overrides apply only outside trial, after the defaults above.
        if (!trial && !string.IsNullOrWhiteSpace(name))
        {
            shell.IntakeDisplayName = name.Trim();
        }
        if (!trial && !string.IsNullOrWhiteSpace(birth))
        {
            shell.IntakeBirthDateText = birth.Trim();
        }
        // Recomputed last so all intake fields are in place before the chart is built.
        shell.RecomputeChart();
    }

    /// <summary>
    /// Prints the result to the console always and writes it to path only when path is not blank.
    /// </summary>
    public static void VerifyLicenseKey(
        IServiceProvider provider,
        string key,
        string path)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        var beforeIsActivated = shell.IsActivated;
        var beforeProductName = shell.ProductName;
        shell.ActivationKeyInput = key;
        shell.ActivateLicenseCommand.Execute(null);

        // The first two members take their names from locals, so their JSON keys start lowercase
        // unlike the others.
        var payload = new
        {
            beforeIsActivated,
            beforeProductName,
            AfterIsActivated = shell.IsActivated,
            AfterProductName = shell.ProductName,
            LicenseState = shell.LicenseState,
            StatusMessage = shell.StatusMessage,
            AfterNavCount = shell.NavItems.Count,
            AfterRuleSetCount = shell.RuleSets.Count,
        };
        var text = JsonSerializer.Serialize(payload, Json);
        if (!string.IsNullOrWhiteSpace(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, text, Encoding.UTF8);
        }
        Console.WriteLine(text);
    }

    /// <summary>
    /// path must be non-empty, since GetFullPath rejects an empty string before any chat runs.
    /// </summary>
    public static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        Directory.CreateDirectory(
            Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, false, null, null, null, null);

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // The input is set and the command awaited on a pool thread, then the caller blocks until
        // the reply is in.
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        // Elapsed time covers scheduling plus the whole chat round trip.
        stopwatch.Stop();

        // Takes the last message that is neither the user's nor the welcome text; a placeholder is
        // recorded when there is none.
        var reply = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var result = new
        {
            Question = question,
            Answer = reply,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            ChartLoaded = shell.LastDocument is not null,
            AiAvailable = provider.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>().IsAvailable(),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
    }

    public static void RunSocialTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(
            Path.GetDirectoryName(Path.GetFullPath(path))!);

        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, false, null, null, null, null);

        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        Task.Run(async () =>
        {
            await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        stopwatch.Stop();

        // A null draft is treated as empty so the length and contains flags are always defined.
        var draft = shell.SocialPostDraftText ?? "";
        var result = new
        {
            ChartLoaded = shell.LastDocument is not null,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            AiAvailable = provider.GetRequiredService<FortuneKit.LocalAi.LlamaServerHost>().IsAvailable(),
            SocialPostStatus = shell.SocialPostStatus,
            SocialPostDraftText = draft,
            DraftLength = draft.Length,
            DraftContainsSampleName = draft.Contains("花子", StringComparison.Ordinal)
                || draft.Contains("サンプル", StringComparison.Ordinal),
            DraftContainsQuestion = draft.Contains("仕事の進め方", StringComparison.Ordinal),
        };
        File.WriteAllText(path, JsonSerializer.Serialize(result, Json), new UTF8Encoding(true));
    }

    /// <summary>
    /// trial keeps the shell unactivated through ApplyScreen; tabIndex, when given, switches the
    /// window's tab before rendering.
    /// </summary>
    public static void RenderUi(
        IServiceProvider provider,
        string path,
        string screen,
        string? birth,
        string? name,
        string? ruleset,
        string? castAt,
        bool trial,
        double renderHeight,
        int? tabIndex = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        PrepareShell(shell, trial, birth, name, ruleset, castAt);

        if (!trial)
        {
            // 流派比較と相性計算は、人間が操作しなければ表が空のまま出力される。
            SetupCompatibilitySample(shell);
            // Fills the compatibility table before the screen is captured.
            shell.ExecuteCompatibilityCommand.Execute(null);
            // Reselects the first customer with the sample name, falling back to the current
            // selection if none is found.
            shell.SelectedCustomer = shell.Customers.FirstOrDefault(c => c.DisplayName == "サンプル 花子")
                ?? shell.SelectedCustomer;
            // Reapplies the intake and overrides, then recomputes, after the customer setup
            // changed the shell.
            PrepareShell(shell, false, birth, name, ruleset, castAt);

            // 団体の集計も表を人間が操作しなければ空のまま出力される。
            foreach (var member in shell.GroupMembers)
            {
                // Every member is selected so the group computation has rows to aggregate.
                member.IsSelected = true;
            }
            shell.ComputeGroupCompatibilityCommand.Execute(null);

            // 現地観測の欄も人間が入力しなければ空のまま出力される。
            shell.NewAppointmentName = "サンプル 花子";
            shell.AddAppointmentCommand.Execute(null);
            // Assumes at least one kind option; index 0 is read without a guard.
            shell.NewNoteKind = shell.ExternalKindOptions[0];
            shell.NewNoteObservation = shell.NewNoteObservationOptions.FirstOrDefault() ?? "東";
            shell.NewNoteMemo = "起卦の直前に観測";
            shell.AddExternalNoteCommand.Execute(null);
            // Guarded because the add command may not have produced a note.
            if (shell.ExternalNotes.Count > 0)
            {
                shell.ExternalNotes[0].UseInReading = true;
            }
            // Uses the fifth kind when more than four exist, otherwise the first.
            shell.NewNoteKind = shell.ExternalKindOptions.Count > 4
                ? shell.ExternalKindOptions[4] : shell.ExternalKindOptions[0];
            shell.NewNoteObservation = shell.NewNoteObservationOptions.FirstOrDefault() ?? "鳥の声";
            shell.NewNoteMemo = "後日、結果を照合する";
            shell.AddExternalNoteCommand.Execute(null);
            if (shell.ExternalNotes.Count > 1)
            {
                shell.ExternalNotes[1].Outcome = "符合した";
            }
            // 観測を反映して再算出する。
            shell.RecomputeChart();
        }

        // 万物類象の検索と、起卦法の比較が走った直後の表示。
        shell.WanwuQuery = "震";
        // Runs in both editions so the method comparison is populated on whichever screen is
        // rendered.
        shell.CompareCastMethodsCommand.Execute(null);
        // Only the pdf screen gets a refreshed standard preview before capture.
        if (screen.Trim().ToLowerInvariant() == "pdf")
        {
            // PDF画面では標準鑑定書のプレビューを更新しておく。
            Task.Run(() => shell.RefreshPreviewCommand.ExecuteAsync("standard")).GetAwaiter().GetResult();
        }

        // Selects the screen before the window is resolved and rendered.
        ApplyScreen(shell, screen, keepTrial: trial);
        var window = provider.GetRequiredService<MainWindow>();
        if (tabIndex is { } explicitTab)
        {
            window.SelectTab(explicitTab);
        }

        // Rendered first so bindings are resolved before the audit walks the window.
        window.RenderToPng(path, renderHeight);

        // すべての{Binding}の解決状態を監査し、壊れたものを一件ずつ記録する。
        File.WriteAllText(
            path + ".bindings.txt",
            BindingAudit.Run(window),
            new UTF8Encoding(true));
    }

    /// <summary>
    /// Unknown keys fall back to Chart; e.g. " Live " lowercases to "live" and selects LiveCockpit.
    /// </summary>
    public static void ApplyScreen(ShellViewModel shell, string screen, bool keepTrial = false)
    {
        var key = screen.Trim().ToLowerInvariant();
        // 体験版の画面検証（keepTrial）では製品版へ切り替えない。
        if (!keepTrial && key is not ("activation" or "manual-activation"))
        {
            // Activation is forced for every other screen so premium and full-edition screens can
            // be shown.
            shell.IsActivated = true;
        }
        shell.SelectedScreen = key switch
        {
            "diagnostics" or "first-run" or "firstrun" => AppScreen.FirstRun,
            "activation" or "manual-activation" => AppScreen.Activation,
            "dashboard" => AppScreen.Dashboard,
            "customers" or "customer" => AppScreen.Customers,
            "intake" => AppScreen.Intake,
            "chart" or "board" => AppScreen.Chart,
            "details" => AppScreen.Details,
            "cycles" or "fortune" => AppScreen.Fortune,
            "comparison" or "ruleset-comparison" => AppScreen.Comparison,
            "compatibility" => AppScreen.Compatibility,
            "group" => AppScreen.Group,
            "editor" or "reading-editor" => AppScreen.Editor,
            "pdf" => AppScreen.Pdf,
            "practice" => AppScreen.Practice,
            "takujitsu" or "signature" or "external" => AppScreen.Takujitsu,
            "tools" => AppScreen.Tools,
            "ruleset" or "ruleset-settings" => AppScreen.RuleSetSettings,
            "master-data" or "glossary" or "master" => AppScreen.Master,
            "settings" => AppScreen.Settings,
            "assistant" or "ai" or "ai-assistant" or "chat" => AppScreen.Ai,
            "studio" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" or "kaisetsu-bunko" => AppScreen.LibraryViewer,
            "cockpit" or "live-cockpit" or "live" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "present" or "presentation" => AppScreen.PresentationMode,
            _ => AppScreen.Chart,
        };
    }

    /// <summary>論理ツリーと視覚ツリーを再帰でたどり、解決に失敗したバインドを一件ずつ返す。</summary>
    private static class BindingAudit
    {
        /// <summary>
        /// The count covers every failure, but listed lines are deduplicated; the same failure
        /// twice gives BINDING_ERRORS=2 with one line.
        /// </summary>
        public static string Run(DependencyObject root)
        {
            var bad = new List<string>();
            var seen = new HashSet<DependencyObject>();
            var total = 0;
            Walk(root, bad, seen, ref total);
            if (bad.Count == 0)
            {
                return $"BINDING_ERRORS=0 (checked {total} bindings)";
            }
            return $"BINDING_ERRORS={bad.Count} (checked {total} bindings){Environment.NewLine}{string.Join(Environment.NewLine, bad.Distinct())}";
        }

        private static void Walk(DependencyObject node, List<string> bad, HashSet<DependencyObject> seen, ref int total)
        {
            // Logical and visual trees overlap, so the seen set stops nodes from being visited and
            // counted twice.
            if (!seen.Add(node))
            {
                return;
            }

            // Only bindings held as local values are seen; a binding applied through a style
            // setter is not in this table.
            var entries = node.GetLocalValueEnumerator();
            while (entries.MoveNext())
            {
                if (entries.Current.Value is not BindingExpressionBase expression)
                {
                    continue;
                }
                total++;
                // Only path and target-update errors count; inactive, detached or source-update
                // states are not reported.
                if (expression.Status is BindingStatus.PathError or BindingStatus.UpdateTargetError)
                {
                    // Multi- and priority-binding expressions are not BindingExpression, so their
                    // path shows as "?".
                    var bindingPath = (expression as BindingExpression)?.ParentBinding?.Path?.Path ?? "?";
                    bad.Add($"{node.GetType().Name}.{entries.Current.Property.Name} <- {{Binding {bindingPath}}} [{expression.Status}]");
                }
            }

            foreach (var child in LogicalTreeHelper.GetChildren(node))
            {
                // Logical children can be plain objects such as strings, which are skipped.
                if (child is DependencyObject childObject)
                {
                    Walk(childObject, bad, seen, ref total);
                }
            }

            // VisualTreeHelper accepts only Visual or Visual3D nodes, so other nodes end here.
            if (node is Visual or Visual3D)
            {
                var count = VisualTreeHelper.GetChildrenCount(node);
                for (var i = 0; i < count; i++)
                {
                    Walk(VisualTreeHelper.GetChild(node, i), bad, seen, ref total);
                }
            }
        }
    }
}
