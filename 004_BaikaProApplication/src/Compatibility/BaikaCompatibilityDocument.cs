/*
 * Defines the immutable result of a two-person compatibility reading: a score record for one
 * chosen theme, and a document that gathers both people's life hexagrams, their own and cross
 * relation labels, the base score and the per-theme totals. Every member except DeepReadings is
 * marked required, so an object initializer must set all of them or the build fails. DeepReadings
 * can be left out and then holds an empty array. Both types are records, so two instances with
 * equal members compare as equal.
 */

namespace BaikaPro.Application.Compatibility;

/// <summary>相性診断で選んだテーマ別スコア。</summary>
public sealed record BaikaCompatibilityThemeScore(
    string ThemeId,
    string Label,
    int Score,
    int BaseScore,
    int JointAdjust,
    int FlowAdjust,
    string JointHexagramName,
    string JointRelationLabel,
    int JointMovingLine);

/// <summary>
/// 相性診断のドキュメント。
/// 二者プロフィール参照 (<see cref="BaikaCompatibilitySubject"/>, <see cref="SubjectKey"/>) を
/// 補足情報として公開する。
/// </summary>
public sealed record BaikaCompatibilityDocument
{
    /// <summary>入力された二人の対象。</summary>
    public required BaikaCompatibilitySubject Subject { get; init; }

    /// <summary>
    /// 二者関係プロフィールの安定キー。
    /// A/B 順に意味がある。
    /// </summary>
    public required string SubjectKey { get; init; }

    /// <summary>A の終身本卦（表示用テキスト）。</summary>
    public required string PersonALifeHexagram { get; init; }

    /// <summary>B の終身本卦（表示用テキスト）。</summary>
    public required string PersonBLifeHexagram { get; init; }

    /// <summary>A の体用関係ラベル。</summary>
    public required string PersonATiLabel { get; init; }

    /// <summary>B の体用関係ラベル。</summary>
    public required string PersonBTiLabel { get; init; }

    /// <summary>A 体 → B 用 の関係ラベル。</summary>
    public required string AToBLabel { get; init; }

    /// <summary>B 体 → A 用 の関係ラベル。</summary>
    public required string BToALabel { get; init; }

    /// <summary>関係の説明文言。</summary>
    public required string RelationText { get; init; }

    /// <summary>基礎スコア（補正加算前）。</summary>
    public required int BaseScore { get; init; }

    /// <summary>テーマごとの合計点（補正後）。</summary>
    public required IReadOnlyList<BaikaCompatibilityThemeScore> Scores { get; init; }

    /// <summary>
    /// Joint readings are keyed by string and, being required, must be supplied even when there is
    /// nothing to show; an empty dictionary covers that case.
    /// </summary>
    public required IReadOnlyDictionary<string, Readings.BaikaReadingDocument> JointReadings { get; init; }

    /// <summary>
    /// The list keeps the order the notes were given in.
    /// </summary>
    public required IReadOnlyList<string> Notes { get; init; }

    /// <summary>
    /// `required` only forces a value to be assigned at construction; it does not stop an empty
    /// string.
    /// </summary>
    public required string ScoreNote { get; init; }

    public required string Disclaimer { get; init; }

    /// <summary>
    /// Like the other texts, it is set once through init and cannot change afterwards.
    /// </summary>
    public required string AiSummary { get; init; }

    /// <summary>
    /// 期間別の深読み。
    /// 既定値は <see cref="Array.Empty{T}"/> で既存呼び出し互換。
    /// </summary>
    public IReadOnlyList<Readings.BaikaDeepReadingGroup> DeepReadings { get; init; } = Array.Empty<Readings.BaikaDeepReadingGroup>();
}
