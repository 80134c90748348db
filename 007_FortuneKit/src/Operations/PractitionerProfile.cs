/*
 * The practitioner's office and branding printed on reports and cards, and its JSON store. The
 * profile is read again on every export, so an edit shows on the next report.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定者・屋号の情報（鑑定書のヘッダー・フッター・結びに印字）。</summary>
/// <param name="Brand">屋号・ブランド名。</param>
/// <param name="PractitionerName">鑑定者名。</param>
/// <param name="Contact">連絡先。</param>
/// <param name="AccentColor">アクセント色（#RRGGBB）。</param>
/// <param name="Mark">紋章にする一文字。</param>
/// <param name="Disclaimer">免責事項。</param>
public sealed record PractitionerProfile(
    string Brand,
    string PractitionerName,
    string Contact,
    string AccentColor,
    string Mark,
    string Disclaimer);

/// <summary>鑑定者プロフィールの保存先。</summary>
public interface IPractitionerProfileStore
{
    /// <summary>保存されたプロフィール（なければ既定のもの）。</summary>
    PractitionerProfile Load();
    void Save(PractitionerProfile profile);
}

/// <summary>鑑定者プロフィールを JSON ファイルに保存する。</summary>
public sealed class JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile) : IPractitionerProfileStore
{
    public PractitionerProfile Load() => JsonFile.Read<PractitionerProfile>(path) ?? defaultProfile;

    public void Save(PractitionerProfile profile) => JsonFile.Write(path, profile);
}
