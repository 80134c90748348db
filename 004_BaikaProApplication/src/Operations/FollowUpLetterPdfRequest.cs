using FortuneKit.Application.Operations;

namespace BaikaPro.Application.Operations;

/// <summary>フォロー文面PDFの出力要求（お客様へ渡す一枚のフォローレター）。</summary>
/// <param name="CustomerId">対象のお客様ID。</param>
/// <param name="CustomerName">対象のお客様名。</param>
/// <param name="ThisYearLabel">依頼者基準の「今年」ラベル。</param>
/// <param name="ThisMonthLabel">依頼者基準の「今月」ラベル。</param>
/// <param name="TodayLabel">依頼者基準の「今日」ラベル。</param>
/// <param name="UpcomingEvents">対象期間に近づくお客様の切替・誕生日イベント列。</param>
/// <param name="Greeting">冒頭句。事務所が編集する自由文。</param>
/// <param name="Closing">結び句（例:「よろしくお願いいたします」）。事務所が編集する自由文。</param>
/// <param name="Disclaimer">案内文末尾の文面調整句。</param>
/// <param name="OutputDirectory">出力先ディレクトリ（必須）。</param>
/// <param name="Profile">事務所のプロフィール（省略可）。</param>
/// <param name="IsTrial">試用版ビルドかどうか（既定=false）。</param>
/// <param name="DesignThemeId">デザインテーマID（省略可）。</param>
public sealed record FollowUpLetterPdfRequest(
    string CustomerId,
    string CustomerName,
    string ThisYearLabel,
    string ThisMonthLabel,
    string TodayLabel,
    IReadOnlyList<FollowUpEvent> UpcomingEvents,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>フォローレターPDFの出力結果。</summary>
/// <param name="OutputPath">出力した単一PDFの実パス。</param>
/// <param name="BytesWritten">PDFのバイト数。</param>
/// <param name="PageCount">組版上のページ数（単一PDF）。</param>
/// <param name="CreatedAt">生成時刻。</param>
/// <param name="Message">短い完了メッセージ（UI向け）。</param>
public sealed record FollowUpLetterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
