/*
 * The operations of 004 on the joined composer: the tools calendar and takujitsu rows, follow-up
 * events, the prep sheet, the rule-set comparison, and the JSON stores in a temporary data folder.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;

namespace BaikaPro.Tests.Application;

public class OperationsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder,
    /// prefixed "baika-app-", for the JSON store files it writes.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("baika-app-").FullName;

    /// <summary>
    /// Runs after each test and deletes the folder with everything in it, so no store file from one
    /// test is seen by another.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    private static readonly BaikaToolsSubject Person = new(App.Subject, new DateTime(1985, 6, 15, 9, 30, 0), true);

    [Fact]
    public void Tools_calendar_and_takujitsu_rows_for_a_month()
    {
        // The tools service is built on the same joined composer the reading tests use, together
        // with the embedded master data.
        var tools = new BaikaToolsData(App.Composer, new EmbeddedBaikaMasterProvider());

        var calendar = tools.BuildCalendar(2026, 7, App.Standard);
        // July has 31 days, so there is one day row per date; the hour list is expected to hold 12
        // rows whatever the month.
        Assert.Equal(31, calendar.Days.Count);
        Assert.Equal(12, calendar.Hours.Count);
        // 2026-07-20 = 旧暦6月7日、午年: the time cast's numbers.
        var day = calendar.Days[19];
        // Days starts with the 1st at index 0, so index 19 is the 20th. The tuple checks all five
        // values in one assertion, so a failure shows them all.
        Assert.Equal((7, 6, 7, 20, "震"), (day.YearNo, day.MonthNo, day.DayNo, day.UpperSum, day.UpperTrigram));

        // The window is 31 days from July 1 for Person.
        var taku = tools.BuildTakujitsu(Person, new DateOnly(2026, 7, 1), 31, App.Standard);
        // Each candidate counts toward exactly one of the two tallies, so the tallies add up to
        // the list length.
        Assert.Equal(taku.SupportDayCount + taku.SameDayCount, taku.Candidates.Count);
        // The kind of each candidate picks the '・'-joined list its day branch must appear in:
        // SameBranches for "比和の日", SupportBranches for any other kind.
        Assert.All(taku.Candidates, c => Assert.Contains(c.DayBranch, (c.Kind == "比和の日" ? taku.SameBranches : taku.SupportBranches).Split('・')));
        // Month 13 has to throw rather than yield an empty calendar.
        Assert.Throws<BaikaCalculationException>(() => tools.BuildCalendar(2026, 13, App.Standard));
    }

    [Fact]
    public void Follow_up_finds_the_year_switch_and_the_birthday_in_order()
    {
        // Events for customer C-1, born 1985-06-15, are collected from 2025-12-01 to 2026-07-01.
        var events = BaikaFollowUpDetector.DetectRange(App.Composer, "C-1", "山田花子", new DateOnly(1985, 6, 15), null,
            Gender.Female, new DateOnly(2025, 12, 1), new DateOnly(2026, 7, 1));

        // The expected year hexagram is built separately: a life reading cast at 12:00 with the
        // flag false, then the 2026 year reading from it.
        var year = App.Composer.ComposeYear(App.Subject, App.Composer.ComposeLife(App.Subject, new DateTime(1985, 6, 15, 12, 0, 0), false, App.Standard).Reading, 2026, App.Standard);
        // The order matters: 2026-02-17, the 旧暦 new year that CalendarTests checks, comes before
        // the birthday on June 15.
        Assert.Equal([(new DateOnly(2026, 2, 17), FollowUpKinds.YearSwitch), (new DateOnly(2026, 6, 15), FollowUpKinds.Birthday)],
            events.Select(e => (e.Date, e.Kind)));
        Assert.Contains(year.Hexagrams.Primary.Name, events[0].Title);
        // The age is 2026 minus 1985, which gives 41.
        Assert.Equal("41歳の誕生日", events[1].Title);
    }

    [Fact]
    public void Prep_sheet_fills_the_life_summary_for_a_customer_and_drafts_without_one()
    {
        var appointment = new AppointmentDto("A-1", "山田花子", new DateTimeOffset(2026, 7, 20, 10, 0, 0, CastInput.JstOffset), 10000, "総合鑑定", "予約", "転職の相談");
        var customer = new PrepSheetContentBuilder.CustomerLookup("C-1", "山田花子", new DateOnly(1985, 6, 15), new TimeOnly(9, 30), Gender.Female);
        // The expected summary comes from a life reading at the customer's 09:30 with the flag
        // true, so the filled sheet must use the lookup's birth time.
        var life = App.Composer.ComposeLife(App.Subject, new DateTime(1985, 6, 15, 9, 30, 0), true, App.Standard);

        var filled = PrepSheetContentBuilder.Build(App.Composer, appointment, customer, new DateOnly(2026, 7, 20), null, null);
        Assert.StartsWith($"終身卦 {life.Hexagrams.Primary.Name}（", filled.LifeSummary);
        Assert.NotNull(filled.Snapshot?.Day);
        Assert.Null(filled.UnmatchedReason);

        // With no customer and an ambiguous match, the summary and snapshot stay null, the
        // appointment memo passes through unchanged, and a reason is recorded.
        var draft = PrepSheetContentBuilder.Build(App.Composer, appointment, null, new DateOnly(2026, 7, 20), null, null, isAmbiguousMatch: true);
        Assert.Equal((null, null, "転職の相談"), (draft.LifeSummary, draft.Snapshot, draft.Memo));
        Assert.NotNull(draft.UnmatchedReason);
    }

    [Fact]
    public void Lecturer_kit_quizzes_offer_four_different_choices_with_one_answer()
    {
        // This is the same 2026-07-20 10:10 time cast that ReadingTests derives by hand.
        var doc = App.Composer.Compose(new BaikaReadingRequest(App.Subject, "転職", CastInput.FromTime(new DateTime(2026, 7, 20, 10, 10, 0)), App.Standard));
        var kit = BaikaLecturerKitContentBuilder.Build(doc, new EmbeddedBaikaMasterProvider(), LecturerKitLevel.Intermediate);

        // Question 3 picks from the six moving lines.
        Assert.All(kit.Quiz, q =>
        {
            // The texts are compared after Distinct, so two choices with the same wording would
            // fail the check.
            Assert.Equal(4, q.Choices.Select(c => c.Text).Distinct().Count());
            Assert.Single(q.Choices, c => c.IsCorrect);
        });
    }

    [Fact]
    public void Ics_writes_an_appointment_at_its_local_clock_time_whatever_its_offset()
    {
        var local = new DateTime(2026, 7, 20, 10, 0, 0);
        // The offset is picked to differ from the machine's own offset at that moment: on a JST
        // machine `at` becomes 01:00+00:00, elsewhere it is JST. This shows the builder converts
        // the instant to local clock time.
        var offset = TimeZoneInfo.Local.GetUtcOffset(local) == CastInput.JstOffset ? TimeSpan.Zero : CastInput.JstOffset;
        var at = new DateTimeOffset(local).ToOffset(offset);

        var ics = IcsCalendarBuilder.Build([new AppointmentDto("A-1", "山田花子", at, 10000, "総合鑑定", "予約", "")], new DateOnly(2026, 7, 20), 1);

        Assert.Equal(1, ics.EventCount);
        // The times carry no zone suffix, the end is one hour after the start, and lines end in
        // CRLF as iCalendar text requires.
        Assert.Contains("DTSTART:20260720T100000\r\nDTEND:20260720T110000\r\n", ics.Content);
    }

    [Fact]
    public void Cast_history_appends_once_reloads_and_feeds_the_diff()
    {
        var path = Path.Combine(_dir, "history.json");
        var docs = new[] { new DateTime(2026, 7, 20, 10, 10, 0), new DateTime(2026, 7, 21, 15, 0, 0) }
            .Select(t => App.Composer.Compose(new BaikaReadingRequest(App.Subject, "転職", CastInput.FromTime(t), App.Standard)))
            .Select(d => BaikaDiffBuilder.ToEntry("C-1", d)).ToList();
        // docs[1] is appended twice, with the earlier docs[0] in between.
        var store = new JsonCastHistoryStore(path);
        store.Append("C-1", docs[1]);
        store.Append("C-1", docs[0]);
        store.Append("C-1", docs[1]);

        // A second store reads the file, so the check covers what was written to disk, not
        // in-memory state. Equality with docs means the duplicate is dropped and the entries come
        // back earliest first.
        var loaded = new JsonCastHistoryStore(path).Load("C-1");
        Assert.Equal(docs, loaded);
        var report = BaikaDiffBuilder.Build(loaded, new DateOnly(2026, 7, 1));
        // The overall changes must equal Compare from the earlier entry to the later one, and the
        // first changed field is expected to be 本卦.
        Assert.Equal(BaikaDiffBuilder.Compare(docs[0], docs[1]), report.Overall!.Changes);
        Assert.Equal("本卦", report.Overall.Changes[0].Field);
        // Starting at the later entry's own date must leave no overall comparison.
        Assert.Null(BaikaDiffBuilder.Build(loaded, new DateOnly(2026, 7, 21)).Overall);

        File.WriteAllText(path, "{ broken");
        // A corrupt history file throws, unlike the mail templates further down, which fall back
        // to defaults.
        Assert.Throws<InvalidDataException>(() => store.Load("C-1"));
    }

    [Fact]
    public void Cockpit_notes_update_and_delete_by_entry_id()
    {
        var store = new JsonCockpitNoteStore(Path.Combine(_dir, "notes.json"));
        var at = new DateTimeOffset(2026, 7, 20, 10, 0, 0, CastInput.JstOffset);
        // The last argument is the entry id; Update and Delete find entries by it.
        store.Append("C-1", new CockpitNoteEntry(at, "総合", 60, "初回", "N-1"));
        store.Append("C-1", new CockpitNoteEntry(at, "総合", 90, "二回目", "N-2"));

        store.Update("C-1", new CockpitNoteEntry(at, "総合", 60, "初回（追記）", "N-1"));
        store.Delete("C-1", "N-2");

        Assert.Equal(["初回（追記）"], store.Load("C-1").Select(n => n.Text));
        // An unknown id throws rather than being appended as a new note.
        Assert.Throws<InvalidOperationException>(() => store.Update("C-1", new CockpitNoteEntry(at, "総合", 0, "", "N-9")));
    }

    [Fact]
    public void Mail_templates_fall_back_to_the_default_on_a_broken_file()
    {
        var path = Path.Combine(_dir, "mail.json");
        var store = new JsonMailTemplateStore(path);
        // `with` copies Default and changes only Greeting, so the record equality later compares
        // every template field.
        store.Save(MailTemplateSet.Default with { Greeting = "{customerName} 様" });
        Assert.Equal("{customerName} 様", store.Load().Greeting);

        File.WriteAllText(path, "not json");
        // A file that is not JSON loads as the default set instead of throwing.
        Assert.Equal(MailTemplateSet.Default, store.Load());
    }

    [Fact]
    public void Rule_set_comparison_rows_differ_where_the_axes_differ()
    {
        // Born between 立春 (2/4) and 旧正月 (2/20): the year boundary changes the year number.
        var subject = new BaikaToolsSubject(App.Subject, new DateTime(1985, 2, 10, 12, 0, 0), true);
        // The conditions come from the user-defined preset and are compared for the 1985-02-10
        // subject on 2026-07-20.
        var rows = BaikaRuleSetComparisonBuilder.Build(App.Composer,
            BaikaRuleSetComparisonBuilder.Conditions(BaikaProfilePresets.UserDefined()), subject, new DateOnly(2026, 7, 20));

        // Rows come back in this fixed order, and STANDARD is the first row, serving as the
        // baseline.
        Assert.Equal(["STANDARD", "RISSHUN_LATEZI", "USER_DEFINED", "STANDARD_LEAP_NEXT", "STANDARD_WANGSHUAI_LUNAR"], rows.Select(r => r.RuleSetId));
        Assert.True(rows[0].IsBaseline);
        // Each memo starts with the axes that differ from the baseline. RISSHUN_LATEZI differs in
        // both the year and the day boundary, which also changes its 終身卦.
        Assert.StartsWith("年の切替が異なる・日の切替が異なる。", rows[1].DifferenceMemo);
        Assert.Contains("終身卦が", rows[1].DifferenceMemo);
        // The user-defined preset's axes match the baseline, so its memo opens with "no
        // difference".
        Assert.StartsWith("軸の違いなし。", rows[2].DifferenceMemo);
        Assert.StartsWith("閏月の数え方が異なる。", rows[3].DifferenceMemo);
        Assert.StartsWith("旺衰の月令基準が異なる。", rows[4].DifferenceMemo);
    }
}
