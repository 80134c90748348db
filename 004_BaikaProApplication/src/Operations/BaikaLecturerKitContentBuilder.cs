/*
 * Turns one reading into a lecturer worksheet with three parts: labelled calculation fields, five
 * step-by-step hints, and five four-choice quiz questions. Every part draws on the same cast,
 * hexagram and body/use (ti/yong) data from the document. Each field's third argument is false for
 * the cast time, lunar date and school, true for the starting trigram numbers and moving line, and
 * follows the chosen level for every other field. Quiz choices come from master data and are
 * rotated by a seed taken from the cast numbers.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>講師キットに入れる計算レベル別の本文と資料を作る。</summary>
public static class BaikaLecturerKitContentBuilder
{
    public static LecturerKitWorksheet Build(BaikaReadingDocument doc, IBaikaMasterProvider master, LecturerKitLevel level)
    {
        var intermediate = level == LecturerKitLevel.Intermediate;
        var cast = doc.Cast;
        var hex = doc.Hexagrams;
        var ty = doc.TiYong;

        var fields = new List<LecturerKitFieldDto>
        {
            new("起卦日時", $"{cast.CastAtJst:yyyy年M月d日 H時mm分}", false),
            new("旧暦", cast.LunarLabel, false),
            new("採用した流派", cast.ProfileDisplayName, false),
            new("年支数", $"{cast.YearNo}（{cast.YearBranchLabel}）", intermediate),
            new("月数", cast.MonthNo.ToString(), intermediate),
            new("日数", cast.DayNo.ToString(), intermediate),
            new("時支数", $"{cast.HourNo}（{cast.HourBranchLabel}）", intermediate),
            new("年＋月＋日の和", cast.UpperSum.ToString(), intermediate),
            new("上卦の先天数（起点）", $"{cast.UpperNo}　{hex.Primary.UpperLabel}", true),
            new("下卦の先天数（起点）", $"{cast.LowerNo}　{hex.Primary.LowerLabel}", true),
            new("動爻（起点）", cast.MovingLineLabel, true),
            new("本卦", hex.Primary.Name, intermediate),
            new("互卦", hex.Mutual.Name, intermediate),
            new("変卦", hex.Changed.Name, intermediate),
            new("体", ty.TiLabel, intermediate),
            new("用", ty.YongLabel, intermediate),
            new("体用の関係", ty.RelationLabel, intermediate),
        };

        var hints = new List<LecturerKitHintDto>
        {
            new("1", "旧暦の年・月・日と時支から数を求める",
                $"{cast.CastAtJst:yyyy年M月d日 H時mm分} → {cast.LunarLabel}／年支数{cast.YearNo}（{cast.YearBranchLabel}）・月数{cast.MonthNo}・日数{cast.DayNo}・時支数{cast.HourNo}（{cast.HourBranchLabel}）",
                $"時間起卦は旧暦の年月日を数に直して使います。年は十二支を子1・丑2…亥12の番号にした年支数、月と日は旧暦の月・日の数、時は時支を同じ番号にした時支数です。年の切替・日の切替・閏月の数え方は流派で決まります（{cast.SchoolAxes}）。"),
            new("2", "上卦の先天数を求める",
                $"{cast.UpperFormula} → 先天数{cast.UpperNo}（{hex.Primary.UpperLabel}）",
                "年支数＋月数＋日数の和を8で割った余りが上卦の先天数です（余り0は8）。先天数は乾1・兌2・離3・震4・巽5・坎6・艮7・坤8です。"),
            new("3", "下卦の先天数を求める",
                $"{cast.LowerFormula} → 先天数{cast.LowerNo}（{hex.Primary.LowerLabel}）",
                "年支数＋月数＋日数＋時支数の和を8で割った余りが下卦の先天数です（余り0は8）。"),
            new("4", "動爻を求める",
                cast.MovingFormula + " → " + cast.MovingLineLabel,
                "年支数＋月数＋日数＋時支数の和を6で割った余りが動爻の位置です（余り0は6）。初爻から数えて、その爻が動きます。"),
            new("5", "互卦・変卦と体用を決める",
                $"本卦 {hex.Primary.Name}／互卦 {hex.Mutual.Name}／変卦 {hex.Changed.Name}／体 {ty.TiLabel}・用 {ty.YongLabel}（{ty.TiPositionLabel}）／{ty.RelationLabel}",
                "互卦は本卦の2〜4爻を下卦、3〜5爻を上卦にした卦、変卦は動爻の陰陽を反転した卦です。動爻が1〜3なら下卦が用で上卦が体、4〜6なら上卦が用で下卦が体になります。体から見た用の五行の関係で、用生体・比和・体剋用・体生用・用剋体の5型に分けます。"),
        };

        // The candidate lists are the eight trigram labels for numbers 1 to 8, the six moving-line
        // labels, and the relation labels in JudgementTable's standard order.
        var trigramCands = Enumerable.Range(1, 8).Select(n => RationaleLabels.Trigram(master.TrigramByNo(n))).ToList();
        var lineCands = Enumerable.Range(1, 6).Select(RationaleLabels.MovingLine).ToList();
        var relCands = JudgementTable.StandardOrder.Select(r => r.ToJa()).ToList();

        // 選択肢はいつも同じにならないよう、起卦の番号で並びを変える（正答は常に1つ）。
        var scatter = (cast.UpperNo * 7 + cast.LowerNo * 3 + cast.MovingLine);

        // Adding 0 to 4 to the seed gives each question its own rotation. For example, with
        // UpperNo 3, LowerNo 5 and MovingLine 2 the seed is 21 + 15 + 2 = 38, so question 1
        // rotates its four choices by 38 % 4 = 2.
        var quiz = new List<LecturerKitQuizDto>
        {
            MakeQuiz("1", $"{cast.CastAtJst:yyyy年M月d日 H時mm分}の起卦で、上卦の八卦は？", trigramCands, hex.Primary.UpperLabel, scatter, $"上卦の先天数は{cast.UpperNo}です。先天数{cast.UpperNo}は{hex.Primary.UpperLabel}にあたります。"),
            MakeQuiz("2", "同じ起卦で、下卦の八卦は？", trigramCands, hex.Primary.LowerLabel, scatter + 1, $"下卦の先天数は{cast.LowerNo}です。先天数{cast.LowerNo}は{hex.Primary.LowerLabel}にあたります。"),
            MakeQuiz("3", "同じ起卦で、動爻はどこ？", lineCands, cast.MovingLineLabel, scatter + 2, $"年支数＋月数＋日数＋時支数の和を6で割った余りから、{cast.MovingLineLabel}が動きます。"),
            MakeQuiz("4", "同じ起卦の本卦は？", PrimaryChoices(master, hex.Primary.No), hex.Primary.Name, scatter + 3, $"上卦{hex.Primary.UpperLabel}・下卦{hex.Primary.LowerLabel}の組み合わせは{hex.Primary.Name}です。"),
            MakeQuiz("5", "同じ起卦の体用の関係（体から見た用）は？", relCands, ty.RelationLabel, scatter + 4, $"体{ty.TiLabel}と用{ty.YongLabel}の五行の関係は{ty.RelationLabel}です。"),
        };

        return new LecturerKitWorksheet(fields, hints, quiz);
    }

    private static IReadOnlyList<string> PrimaryChoices(IBaikaMasterProvider master, int correctNo)
    {
        // Wrap maps any integer into 1..64. For example, with correctNo 10, 10 - 23 = -13 becomes
        // ((-14 % 64) + 64) % 64 + 1 = 51.
        int Wrap(int n) => ((n - 1) % 64 + 64) % 64 + 1;
        // The offsets +17, -23 and +31 are distinct and nonzero modulo 64, so the four hexagram
        // numbers always differ.
        var ns = new[] { correctNo, Wrap(correctNo + 17), Wrap(correctNo - 23), Wrap(correctNo + 31) };
        return ns.Select(n => master.HexagramByNo(n).Name).ToList();
    }

    private static LecturerKitQuizDto MakeQuiz(string no, string question, IReadOnlyList<string> candidates, string correct, int seed, string explanation)
    {
        var labels = new[] { "ア", "イ", "ウ", "エ" };
        // Lists of four or fewer are used whole. The longer trigram, moving-line and relation
        // lists are cut down by PickFour.
        var unique = candidates.Distinct().ToList();
        var four = unique.Count <= 4 ? unique : PickFour(unique, correct);
        // 正答が固定位置に来ないよう、並びを回す
        var rotation = four.Count == 0 ? 0 : seed % four.Count;
        // The rotation moves the first elements to the end. For example, [A, B, C, D] with
        // rotation 2 becomes [C, D, A, B].
        var ordered = four.Skip(rotation).Concat(four.Take(rotation)).ToList();
        // The correct answer is found by exact text match, so the correct label must appear among
        // the candidates.
        var choices = ordered.Select((t, i) => new LecturerKitQuizChoiceDto(labels[i], t, t == correct)).ToList();
        // First throws an exception when no choice matches the correct text.
        var correctChoice = choices.First(x => x.IsCorrect);
        return new LecturerKitQuizDto(no, question, choices, $"{correctChoice.Label}　{correctChoice.Text}", explanation);
    }

    private static List<string> PickFour(IReadOnlyList<string> candidates, string correct)
    {
        // PickFour walks from the correct answer's index in steps of 3, wrapping around the list.
        // Adding twice the count keeps the index non-negative when IndexOf returns -1. For
        // example, with 8 candidates and idx 2 it picks indices 5, 0 and 3. When the count is a
        // multiple of 3 the steps come back to the start after count / 3 of them, so each round
        // moves on by one more: with 6 candidates and idx 0 it picks indices 3, 1 and 4.
        var idx = candidates.ToList().IndexOf(correct);
        var round = candidates.Count % 3 == 0 ? candidates.Count / 3 : candidates.Count;
        var result = new List<string> { correct };
        for (var k = 1; result.Count < 4 && k < candidates.Count * 2; k++)
            result.Add(candidates[(idx + k * 3 + k / round + candidates.Count * 2) % candidates.Count]);
        // The result is de-duplicated and then capped at four items.
        return result.Distinct().Take(4).ToList();
    }
}
