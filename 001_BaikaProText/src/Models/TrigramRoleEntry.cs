/*
 * Sealed record of the Trigram, Role and Text strings; two instances are equal only when all three
 * match.
 */
namespace BaikaPro.Text.Models;

public sealed record TrigramRoleEntry(string Trigram, string Role, string Text);
