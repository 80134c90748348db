/*
 * Sealed record of Period, Relation and Text; the constructor does no checks, so any strings,
 * including null, pass through.
 */
namespace BaikaPro.Text.Models;

public sealed record FortuneEntry(string Period, string Relation, string Text);
