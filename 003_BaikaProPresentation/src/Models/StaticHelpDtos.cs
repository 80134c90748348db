/*
 * Immutable, string-only rows for the help tables; they hold preformatted text and no logic, and
 * as records they compare by value.
 */
namespace BaikaPro.Presentation.Models;

public sealed record GlossaryRow(string Term, string Meaning);
public sealed record MasterRow(string Group, string Label, string Value, string Note);
public sealed record TrigramInfoRow(string Name, string Reading, string XiantianNo, string Element, string Nature, string Direction, string Branches, string Lines);
public sealed record WanwuRow(string Trigram, string Category, string Items);
/// <summary>
/// One row per month branch, with a column for each of the five strength states.
/// </summary>
public sealed record WangShuaiTableRow(string MonthBranch, string Season, string Wang, string Xiang, string Xiu, string Qiu, string Si);
