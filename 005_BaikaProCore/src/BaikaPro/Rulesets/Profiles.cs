namespace BaikaPro.Rulesets;

/// <summary>月支(旺相表判定に用いる月)を切り替える境界。</summary>
public enum WangShuaiMonthMode
{
    /// <summary>節月境界で切替(60色卦を参照する標準=流派司法の正規)。</summary>
    SolarTerm,
    /// <summary>旧暦月境界(旧暦判定=目安)。</summary>
    LunarMonth
}

/// <summary>旧正月月外の閏月(う月)の月支判定。</summary>
public enum LeapMonthMode
{
    /// <summary>その月(本例 3月卯月)の旺を用いる。</summary>
    SameAsMonth,
    /// <summary>次月(う月=4月辰月相当)相当の月支として判定。</summary>
    NextMonth
}

/// <summary>判定プロファイルの区別。</summary>
public enum JudgementProfileKind
{
    /// <summary>細則適合の標準判定。</summary>
    Standard,
    /// <summary>流派解釈として保存・再走した非標準判定(根拠・人間判断付き)。</summary>
    UserDefined
}
