/*
 * Shared constants for the time-cast PDF: chart kind numbers, a separator character, group names,
 * per-group counts and section heading labels, all referenced by name so that producers and
 * renderers agree on the same strings and values.
 */
namespace BaikaPro.Pdf;

/// <summary>時間起卦PDFで使うグラフ種別・グループ名・見出しの契約定数。</summary>
public static class BaikaPdfContract
{
    /// <summary>
    /// The chart kinds are numbered contiguously from 0. ChartCount equals 4, one past the last
    /// index, so a loop from 0 to below ChartCount visits each kind once.
    /// </summary>
    public const int ChartThreeHexagram = 0;
    public const int ChartTiYongElement = 1;
    public const int ChartMonthlySeries = 2;
    public const int ChartCompatibility = 3;
    public const int ChartCount = 4;

    /// <summary>
    /// A single-character separator; text containing a literal '|' would split at that point.
    /// </summary>
    public const char PackSeparator = '|';

    public const string GroupCast = "起卦";
    public const string GroupCastNumbers = "起卦の数";
    public const string GroupHexagram = "三卦";
    public const string GroupHexagramExtra = "錯卦綜卦";
    public const string GroupTiYong = "体用";
    public const string GroupRole = "経卦の役割";
    /// <summary>
    /// A count placed directly after GroupRole; the other *FieldCount constants follow the same
    /// placement beside their group.
    /// </summary>
    public const int RoleFieldCount = 3;

    public const string GroupHuHen = "互変";
    public const string GroupWangShuai = "旺衰";
    public const string GroupWangShuaiRow = "旺衰の行";

    public const string GroupExternal = "外応";
    public const int ExternalFieldCount = 4;

    public const string GroupTiming = "応期";

    public const string GroupYear = "流年";

    public const string GroupMonth = "流月";
    public const int MonthFieldCount = 6;

    public const string GroupLifeFacts = "生涯の前提";
    public const string GroupLifeYear = "生涯年表";
    /// <summary>
    /// The largest of these counts, at 11.
    /// </summary>
    public const int LifeYearFieldCount = 11;
    public const string GroupLifeBlock = "生涯期要約";
    public const string GroupLifeElement = "体五行指針";
    public const int LifeElementFieldCount = 3;

    public const string GroupCompatFacts = "相性";
    public const string GroupCompatRelation = "相性関係";
    public const string GroupCompatScore = "相性スコア";
    public const int ScoreFieldCount = 4;

    public const string HeadingTiYong = "体用判定";
    public const string HeadingHuHen = "互変の読み";
    public const string HeadingWangShuai = "旺衰の読み";
    /// <summary>
    /// The label ends in a full-width colon, so it reads as a prefix placed before a theme name
    /// rather than as a heading on its own.
    /// </summary>
    public const string HeadingThemePrefix = "テーマ別：";
    public const string HeadingExternal = "外応の読み";
    public const string HeadingTiming = "応期の目安";
    public const string HeadingYear = "流年の読み";
    public const string HeadingMonth = "流月の読み";
    public const string HeadingSummary = "総合所見";
    public const string HeadingNotes = "ご利用にあたって";
    public const string HeadingCompatTrend = "相性の傾向";
    public const string HeadingCompatSummary = "相性の総合所見";
}
