/*
 * Builds three daily card records from one reading cast at noon of the given date, with a fixed
 * subject and an empty theme, so every card for the same date, profile and composer draws on the
 * same hexagrams. Each builder calls Cast again and then copies labels from the returned reading
 * document into its card record. The trigram card also filters the master's wanwu table by the
 * body trigram's name.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 梅花心易の SNS 素材ビルダー。日付から起卦した結果をもとに、
/// 画像1枚・投稿1つにまとめるためのカード素材を作る。
///
/// 日付だけから起卦する（固定の鑑定対象・その日の正午で立てる）ので、
/// 「今日の素材」が一つに決まる。
/// </summary>
public static class BaikaSnsContentBuilder
{
    private static readonly string[] Weekdays = ["日", "月", "火", "水", "木", "金", "土"];
    /// <summary>
    /// DayOfWeek counts Sunday as 0 through Saturday as 6, which matches the array order, so a
    /// Monday reads index 1.
    /// </summary>
    public static string Weekday(DateOnly d) => Weekdays[(int)d.DayOfWeek];

    /// <summary>
    /// Pinning the time to 12:00 means the cast depends only on the date, and the subject label and
    /// empty theme never vary, so one date always yields one set of material.
    /// </summary>
    private static BaikaReadingDocument Cast(BaikaReadingComposer composer, BaikaProfile profile, DateOnly date) =>
        composer.Compose(new BaikaReadingRequest(
            new ReadingSubject("SNS素材"),
            "",
            CastInput.FromTime(date.ToDateTime(new TimeOnly(12, 0))),
            profile));

    // ---------------- 今日の卦 ----------------
    public static SnsTodayCastCard BuildTodayCast(BaikaReadingComposer composer, BaikaProfile profile, DateOnly date)
    {
        var doc = Cast(composer, profile, date);
        var h = doc.Hexagrams;
        return new SnsTodayCastCard(
            date, Weekday(date), doc.Cast.LunarLabel,
            h.Primary.Name, h.Primary.Reading,
            $"上卦 {h.Primary.UpperLabel}／下卦 {h.Primary.LowerLabel}",
            $"{doc.Cast.MovingLineLabel}が動く",
            h.Primary.Keyword,
            $"互卦 {h.Mutual.Name}", $"変卦 {h.Changed.Name}");
    }

    // ---------------- 体用（5型） ----------------
    public static SnsTiYongCard BuildTiYong(BaikaReadingComposer composer, BaikaProfile profile, DateOnly date)
    {
        var doc = Cast(composer, profile, date);
        var ty = doc.TiYong;
        return new SnsTiYongCard(
            date, Weekday(date), doc.Hexagrams.Primary.Name,
            ty.TiLabel, ty.YongLabel, ty.TiPositionLabel,
            ty.RelationLabel, ty.RelationMeaning,
            $"体は{doc.WangShuai.TiStateLabel}（{doc.WangShuai.MonthBranchLabel}）");
    }

    // ---------------- 体の八卦と万物 ----------------
    public static SnsTrigramImageCard BuildTrigramImage(
        BaikaReadingComposer composer, IBaikaMasterProvider master, BaikaProfile profile, DateOnly date)
    {
        var doc = Cast(composer, profile, date);
        var ti = doc.Reading.Analysis.TiYong.TiTrigram; // 体
        // Keeps the first three categories whose trigram name matches the body trigram, in master
        // order, with at most four items each; when nothing matches, the card gets an empty list.
        var things = master.Wanwu
            .Where(w => w.TrigramName == ti.Name)
            .Take(3)
            .Select(w => $"{w.Category}：{string.Join("・", w.Items.Take(4))}")
            .ToList();

        return new SnsTrigramImageCard(
            date, Weekday(date),
            ti.Name, ti.Reading, ti.Element.ToJa(), ti.Nature, ti.Direction, ti.Branches,
            things);
    }
}
