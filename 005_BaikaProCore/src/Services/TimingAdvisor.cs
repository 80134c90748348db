/*
 * Builds timing hints from an analysis: the element that FiveElementRules.ProducedBy returns for
 * the ti element, the ti element itself, the branch names that carry each under the fixed table,
 * and a deduplicated list of candidate numbers.
 */
using System.Collections.Generic;
using System.Linq;

using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>五行→12支の対応（亥子=水・丑辰未戌=土・寅卯=木・巳午=火・申酉=金）。</summary>
public static class TimingAdvisor
{
    /// <summary>支インデックス（0=子...11=亥）→五行。</summary>
    private static readonly FiveElement[] BranchElements =
    {
        FiveElement.Water, FiveElement.Earth, FiveElement.Wood, FiveElement.Wood,
        FiveElement.Earth, FiveElement.Fire, FiveElement.Fire, FiveElement.Earth,
        FiveElement.Metal, FiveElement.Metal, FiveElement.Earth, FiveElement.Water,
    };

    /// <summary>支インデックス（0=子...11=亥）→五行。</summary>
    public static FiveElement BranchElement(int branchIndex) => BranchElements[branchIndex];

    public static TimingHint Advise(TiYongAnalysis analysis, CastDerivation derivation)
    {
        FiveElement Generator(FiveElement e) => FiveElementRules.ProducedBy(e);

        // Returns the names in index order, e.g. Earth gives 丑, 辰, 未, 戌.
        IReadOnlyList<string> Branches(FiveElement h) =>
            Enumerable.Range(0, 12)
                .Where(i => BranchElements[i] == h)
                .Select(i => EmbeddedBaikaMasterProvider.BranchNames[i])
                .ToList();

        Trigram8 tiTrigram = analysis.TiYong.TiTrigram;
        Trigram8 yongTrigram = analysis.TiYong.YongTrigram;
        FiveElement generatorElement = Generator(tiTrigram.Element);

        List<int> numberHints = new List<int>
        {
            tiTrigram.XiantianNo,
            yongTrigram.XiantianNo,
            derivation.MovingLine,
            tiTrigram.XiantianNo + yongTrigram.XiantianNo,
        }.Distinct().ToList();

        return new TimingHint(
            generatorElement,
            tiTrigram.Element,
            Branches(generatorElement),
            Branches(tiTrigram.Element),
            numberHints,
            derivation.MovingLine);
    }
}
