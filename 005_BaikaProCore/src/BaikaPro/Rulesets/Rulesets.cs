/*
 * Holds the year and day boundary options and the ruleset version string. Midnight is 0, so an
 * unset DayBoundary means midnight switching, not the standard.
 */
namespace BaikaPro.Rulesets;

/// <summary>年の境界。第3版は旧正月月、加賀派は立春組込み(目安)。</summary>
public enum YearBoundary
{
    LunarNewYear,
    Risshun
}

/// <summary>日切替。標準=23時(子刻切替)。深夜0時切替は比較設定。</summary>
public enum DayBoundary
{
    /// <summary>23:00-23:59:59 は日干支・時支とも翌日側(標準)。</summary>
    LateZiNextDay = 1,
    /// <summary>0:00判定(検証用の対照設定)。</summary>
    Midnight = 0
}

/// <summary>計算・判定ロジックの版。値を変えたらバージョン番号を上げる。</summary>
public static class BaikaRulesetVersion
{
    public const string Current = "baika-ruleset-1.0";
}
