/*
 * Sealed record of Relation and Text; its equality, hashing and ToString are generated from both
 * fields.
 */
namespace BaikaPro.Text.Models;

public sealed record RelationEntry(string Relation, string Text);
