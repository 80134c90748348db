/*
 * Sealed record of Stage, Relation and Text whose value equality covers every field.
 */
namespace BaikaPro.Text.Models;

public sealed record HuHenEntry(string Stage, string Relation, string Text);
