using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

/// <summary>易径プロファイル比較帳票の要求。</summary>
/// <param name="CustomerName">表紙の相談者。</param>
/// <param name="BirthLine">生年月日時の表示。</param>
/// <param name="BaseDate">年・日の基準日。</param>
/// <param name="Entries">提示する易径（基準から順に）。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
/// <param name="Profile">表紙に載せる主占者プロファイル。</param>
/// <param name="IsTrial">試用スタンプ。</param>
/// <param name="DesignThemeId">デザインテーマの ID。</param>
public sealed record BaikaRuleSetPdfRequest(
    string CustomerName,
    string BirthLine,
    DateOnly BaseDate,
    IReadOnlyList<BaikaRuleSetPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>易径プロファイル比較帳票の出力結果。</summary>
public sealed record BaikaRuleSetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
