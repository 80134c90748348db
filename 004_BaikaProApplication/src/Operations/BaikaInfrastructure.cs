/*
 * Turns a booked appointment into morning prep-sheet data, and stores the mail-reading texts.
 * Build either returns the memo-only Draft, or composes the lifetime reading from the matched
 * customer's birth data, derives the day snapshot from that same reading, and merges past and
 * upcoming follow-up events into at most three changes. Draft is chosen when no customer is
 * supplied, the target date is outside the converter's bounds, or composition throws.
 * JsonMailTemplateStore falls back to MailTemplateSet.Default whenever a stored set cannot be
 * read, and writes through a temporary file.
 */
using System.Text.Json;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Customers;
using FortuneKit.Domain;

namespace BaikaPro.Application.Operations;

/// <summary>
/// アポ行を、朝の準備シートに渡せる静的データへ埋めます。
///
/// 「終身卦」は、その人の生年月日から必ず立てられます。アポ行に生年月日が
/// 結びついている場合は、鑑定室と同じ体用・互卦・変卦へ到達し
/// （BaikaCockpitSnapshotBuilder の体用と同一）、改善・要注意の目安、気をつける時期、
/// 卦意から作る一言（短い結論・今日の使い方）も確定値で返します。当人が未登録などで
/// 突合できないときは、依頼内容・メモだけの下書きに留めます。
/// </summary>
public static class PrepSheetContentBuilder
{
    /// <summary>アポ表示名から照合した既存顧客の情報。</summary>
    public sealed record CustomerLookup(
        string CustomerId,
        string DisplayName,
        DateOnly BirthDate,
        TimeOnly? BirthTime,
        Gender Gender);

    /// <summary>
    /// The order of the guards matters: the missing-customer and out-of-range-date checks run
    /// before any composition, so both return a draft without calling the composer.
    /// </summary>
    public static PrepSheetAppointmentInput Build(
        BaikaReadingComposer composer,
        AppointmentDto appointment,
        CustomerLookup? customer,
        DateOnly targetDate,
        ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        BaikaProfile? profile = null,
        bool isAmbiguousMatch = false)
    {
        // 終身卦は生年月日から確定できる。顧客を突合できないときや、
        // 対象日が計算範囲外のときは、下書きに留める。
        if (customer is null)
        {
            // A reason is attached only for an ambiguous name match; a plain missing customer
            // gives a draft with a null reason.
            return Draft(appointment, isAmbiguousMatch
                ? "同姓同名の顧客が複数登録されているため、自動での終身卦の突合を見送りました。顧客管理から対象者を確認し、必要であれば手動で鑑定を実行してください。"
                : null);
        }

        if (targetDate < LunarConverter.MinDate || targetDate > LunarConverter.MaxDate)
        {
            return Draft(appointment, "対象日が計算範囲（1900〜2100年）の外です。");
        }

        // A null profile falls back to the follow-up detector's default, so the reading, snapshot
        // and both event scans all use the same profile.
        var baika = profile ?? BaikaFollowUpDetector.DefaultProfile;
        var subject = new ReadingSubject(customer.DisplayName, customer.CustomerId, customer.BirthDate, customer.Gender);
        BaikaReadingDocument lifetime;
        BaikaCockpitSnapshot snapshot;
        try
        {
            // An unknown birth time is composed at noon, and the flag passed alongside tells the
            // composer whether the time was actually known.
            lifetime = composer.ComposeLife(subject,
                customer.BirthDate.ToDateTime(customer.BirthTime ?? new TimeOnly(12, 0)),
                customer.BirthTime is not null,
                baika);
            // The snapshot is built from lifetime.Reading, so its tiyong matches the lifetime
            // hexagram rather than being recomputed.
            snapshot = BaikaCockpitSnapshotBuilder.Build(composer, subject, lifetime.Reading, targetDate, baika);
        }
        catch
        {
            // Any exception from either composition step yields a draft with no reason text.
            return Draft(appointment);
        }

        // 「最近の変化」は、直近の鑑定（無ければ12か月前）から本日までの流年・
        // 月運で改善・要注意に入った年・月だけを拾う。流年は明日〜12か月先も
        // 拾い、「これから動く」年として案内する。
        var since = lastSession is not null
            ? DateOnly.FromDateTime(lastSession.CreatedAt.LocalDateTime)
            : targetDate.AddMonths(-12);
        // A last session created on or after the target day would give an empty or inverted
        // window, so the start is pulled back to the day before the target.
        if (since >= targetDate) since = targetDate.AddDays(-1);
        var pastEvents = BaikaFollowUpDetector.DetectRange(
            composer, customer.CustomerId, customer.DisplayName,
            customer.BirthDate, customer.BirthTime, customer.Gender, since, targetDate, baika);
        var forwardEvents = BaikaFollowUpDetector.DetectRange(
            composer, customer.CustomerId, customer.DisplayName,
            customer.BirthDate, customer.BirthTime, customer.Gender,
            targetDate, targetDate.AddMonths(12), baika);
        // Past events come newest first, then forward events soonest first, and only three
        // survive. For example, two past events and four forward ones give both past events plus
        // only the nearest forward one.
        var changes = pastEvents
            .OrderByDescending(e => e.Date)
            .Select(e => new PrepSheetChange(e.Date, e.Kind, e.Title, false))
            .Concat(forwardEvents
                .OrderBy(e => e.Date)
                .Select(e => new PrepSheetChange(e.Date, e.Kind, e.Title, true)))
            .Take(3)
            .ToList();

        // The summary line joins the primary, mutual and changed hexagram names with the ti and
        // yong labels and their relation.
        return new PrepSheetAppointmentInput(
            appointment.CustomerName,
            appointment.ScheduledAt,
            appointment.Theme,
            appointment.Status,
            appointment.Memo,
            $"終身卦 {lifetime.Hexagrams.Primary.Name}（互 {lifetime.Hexagrams.Mutual.Name}・変 {lifetime.Hexagrams.Changed.Name}）　体 {lifetime.TiYong.TiLabel}・用 {lifetime.TiYong.YongLabel}　{lifetime.TiYong.RelationLabel}",
            snapshot,
            lastSession is null ? null : $"{lastSession.CreatedAt.ToLocalTime():yyyy/MM/dd} {lastSession.Theme}",
            lastNote is null ? null : Truncate(lastNote.Text, 220),
            changes,
            null);
    }

    private static string Truncate(string text, int maxLength)
    {
        var trimmed = text.Trim();
        // Trimming happens first, so surrounding whitespace does not count toward the limit. A
        // 230-character note becomes its first 220 characters plus an ellipsis.
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "…";
    }

    /// <summary>終身卦を立てられなかったアポは、依頼内容・メモだけの下書きに留める。</summary>
    private static PrepSheetAppointmentInput Draft(AppointmentDto appointment, string? reason = null)
        => new(
            appointment.CustomerName,
            appointment.ScheduledAt,
            appointment.Theme,
            appointment.Status,
            appointment.Memo,
            null,
            null,
            null,
            null,
            Array.Empty<PrepSheetChange>(),
            reason);
}

/// <summary>
/// メール鑑定の挨拶・締め・免責の文面セット。
/// </summary>
public sealed record MailTemplateSet(
    string Greeting,
    string Closing,
    string Disclaimer)
{
    /// <summary>
    /// The braces mark placeholder tokens that this record keeps as literal text and never
    /// replaces.
    /// </summary>
    public static MailTemplateSet Default { get; } = new(
        Greeting: "{customerName} 様\n\nこの度はメール鑑定にお申し込みいただき、誠にありがとうございます。\nご依頼いただきましたテーマ「{category}」について、梅花心易の起卦（終身卦と今この瞬間の卦）をもとに鑑定いたしましたので、下記のとおりお届けいたします。",
        Closing: "以上、{customerName} 様の鑑定内容をお届けいたします。\nご不明な点や、さらに深掘りしたい点がございましたら、お気軽にご返信ください。",
        Disclaimer: "※ 本鑑定は梅花心易に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");
}

/// <summary>メール鑑定の文面セットを JSON として保存します。</summary>
public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private readonly string _path;
    /// <summary>
    /// Web defaults use camelCase property names and case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public JsonMailTemplateStore(string path) { _path = path; }

    public MailTemplateSet Load()
    {
        // A missing file, a null deserialization result or any read or parse exception all yield
        // the default set.
        try { return File.Exists(_path) ? JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options) ?? MailTemplateSet.Default : MailTemplateSet.Default; }
        catch { return MailTemplateSet.Default; }
    }

    public void Save(MailTemplateSet templates)
    {
        // Creates the parent folder so the first save succeeds; the path must include a directory
        // part.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Writing to a temporary file and then moving it over the target means a failed write
        // leaves the previous file unchanged.
        var tmp = _path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(templates, Options));
        File.Move(tmp, _path, overwrite: true);
    }
}

/// <summary>
/// メール鑑定の PDF 出力に必要な文面と出力先を持つ依頼です。
/// </summary>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
