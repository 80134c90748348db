using FortuneKit.Application.Operations;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations {
    /// <summary>家族マッチング PDF 生成リクエスト。</summary>
    public sealed record FamilyMatrixPdfRequest(
        string FamilyName,
        IReadOnlyList<BaikaPro.Application.Compatibility.BaikaCompatibilityPerson> Members,
        BaikaProfile Ruleset,
        DateTime AtJst,
        string OutputDirectory,
        PractitionerProfile? Profile = null,
        bool IsTrial = false,
        string? DesignThemeId = null);
}
