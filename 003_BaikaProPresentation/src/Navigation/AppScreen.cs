namespace BaikaPro.Presentation.Navigation;

/// <summary>
/// アプリが遷移できる画面。
/// </summary>
public enum AppScreen
{
    /// <summary>初回起動（EULA 同意・ライセンスファイル指定）。</summary>
    FirstRun = 0,

    /// <summary>ライセンス未検証・失効時の導線。</summary>
    Activation,

    /// <summary>ダッシュボード（既定の着地点）。</summary>
    Dashboard,

    /// <summary>顧客一覧（顧客の追加・削除・並べ替え・編集）。</summary>
    Customers,

    /// <summary>鑑定依頼の取り込み。</summary>
    Intake,

    /// <summary>命式表示。</summary>
    Chart,

    /// <summary>命式詳細パネル。</summary>
    Details,

    /// <summary>本鑑定リーダー。</summary>
    Fortune,

    /// <summary>比較の詳細画面。</summary>
    Comparison,

    /// <summary>相性。</summary>
    Compatibility,

    /// <summary>グループ。</summary>
    Group,

    /// <summary>編集。</summary>
    Editor,

    /// <summary>PDF 書出。</summary>
    Pdf,

    /// <summary>単行占入力。</summary>
    Practice,

    /// <summary>周易 占法比較・卜象作成。</summary>
    Takujitsu,

    /// <summary>ツール群。</summary>
    Tools,

    /// <summary>暦基準ルール設定画面（年切替・日切替・閏月・旺相の月判定・判定序列）。</summary>
    RuleSetSettings,

    /// <summary>マスタ。</summary>
    Master,

    /// <summary>詳細設定。</summary>
    Settings,

    /// <summary>AI。</summary>
    Ai,

    /// <summary>出力物作成（ReportStudio）。</summary>
    ReportStudio,

    /// <summary>資料閲覧。</summary>
    LibraryViewer,

    /// <summary>ライブ鑑定表示。</summary>
    LiveCockpit,

    /// <summary>メール同封票。</summary>
    MailReadingPack,

    /// <summary>プレゼン・キオスク用 UI 抑制ビュー。</summary>
    PresentationMode
}
