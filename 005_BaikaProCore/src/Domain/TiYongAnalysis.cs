/*
 * Holds one trigram analysis as a single immutable value: the roles of the Ti, Yong, TiHu, YongHu,
 * ChangedTi and ChangedYong trigrams, three integer scores and a month branch number. The
 * constructor copies each argument into an init-only property. Deconstruct hands them back in the
 * same order. ScoreNet is derived on every read and is never stored.
 */
namespace BaikaPro.Core.Domain;

/// <summary>
/// 体用量化结果。
/// </summary>
public sealed record TiYongAnalysis
{
    /// <summary>
    /// 体用分析结果。
    /// </summary>
    /// <param name="TiYong">体用标识。</param>
    /// <param name="Ti">体卦角色。</param>
    /// <param name="Yong">用卦角色。</param>
    /// <param name="TiHu">体卦互卦角色。</param>
    /// <param name="YongHu">用卦互卦角色。</param>
    /// <param name="ChangedTi">动变后体卦角色。</param>
    /// <param name="ChangedYong">动变后用卦角色。</param>
    /// <param name="ScoreSupport">生体得分。</param>
    /// <param name="ScoreDrain">耗体得分。</param>
    /// <param name="ScoreControl">制体得分。</param>
    /// <param name="MonthBranchNo">月支编号。</param>
    public TiYongAnalysis(TiYong TiYong, TrigramRole Ti, TrigramRole Yong, TrigramRole TiHu,
        TrigramRole YongHu, TrigramRole ChangedTi, TrigramRole ChangedYong,
        int ScoreSupport, int ScoreDrain, int ScoreControl, int MonthBranchNo)
    {
        // Parameters share the property names, so `this.` is what makes each line set the
        // property. Without it every line would assign a parameter to itself, and every property
        // would stay at its default.
        this.TiYong = TiYong;
        this.Ti = Ti;
        this.Yong = Yong;
        this.TiHu = TiHu;
        this.YongHu = YongHu;
        this.ChangedTi = ChangedTi;
        this.ChangedYong = ChangedYong;
        // Scores are stored as given, with no range check. ScoreNet is recomputed from
        // ScoreSupport and ScoreDrain on each read, so a `with` copy that changes either one
        // changes the net too. For example, support 5 and drain 2 give a net of 3, and
        // ScoreControl never enters it.
        this.ScoreSupport = ScoreSupport;
        this.ScoreDrain = ScoreDrain;
        this.ScoreControl = ScoreControl;
        this.MonthBranchNo = MonthBranchNo;
    }

    /// <summary>体用标识。</summary>
    public TiYong TiYong { get; init; }
    /// <summary>体卦角色。</summary>
    public TrigramRole Ti { get; init; }
    /// <summary>用卦角色。</summary>
    public TrigramRole Yong { get; init; }
    /// <summary>体卦互卦角色。</summary>
    public TrigramRole TiHu { get; init; }
    /// <summary>用卦互卦角色。</summary>
    public TrigramRole YongHu { get; init; }
    /// <summary>动变后体卦角色。</summary>
    public TrigramRole ChangedTi { get; init; }
    /// <summary>动变后用卦角色。</summary>
    public TrigramRole ChangedYong { get; init; }
    /// <summary>生体得分。</summary>
    public int ScoreSupport { get; init; }
    /// <summary>耗体得分。</summary>
    public int ScoreDrain { get; init; }
    /// <summary>制体得分。</summary>
    public int ScoreControl { get; init; }
    /// <summary>月支编号。</summary>
    public int MonthBranchNo { get; init; }

    /// <summary>生体得分减耗体得分的净值。</summary>
    public int ScoreNet => ScoreSupport - ScoreDrain;

    /// <summary>
    /// 解构体用分析结果。
    /// </summary>
    public void Deconstruct(out TiYong TiYong, out TrigramRole Ti, out TrigramRole Yong, out TrigramRole TiHu,
        out TrigramRole YongHu, out TrigramRole ChangedTi, out TrigramRole ChangedYong,
        out int ScoreSupport, out int ScoreDrain, out int ScoreControl, out int MonthBranchNo)
    {
        // Outputs follow the constructor's parameter order, so positional deconstruction lines up
        // with construction. ScoreNet is not among the outputs and must be read as a property.
        TiYong = this.TiYong;
        Ti = this.Ti;
        Yong = this.Yong;
        TiHu = this.TiHu;
        YongHu = this.YongHu;
        ChangedTi = this.ChangedTi;
        ChangedYong = this.ChangedYong;
        ScoreSupport = this.ScoreSupport;
        ScoreDrain = this.ScoreDrain;
        ScoreControl = this.ScoreControl;
        MonthBranchNo = this.MonthBranchNo;
    }
}
