using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

/// <summary>整形済み鑑定文の外部出力要求。</summary>
/// <param name="ReadingText">出力する整形済み鑑定文。</param>
/// <param name="SummaryLines">出力ファイルへ転記するリスト行。</param>
/// <param name="OutputDirectory">利用者が指定した保存先フォルダ。</param>
/// <param name="Format">出力形式。</param>
/// <param name="Profile">鑑定士情報。省略可。</param>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile = null);
