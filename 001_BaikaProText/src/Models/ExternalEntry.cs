/*
 * Sealed record pairing Kind and Relation with Text; its properties are init-only, so a change
 * needs a copy made with a with-expression.
 */
namespace BaikaPro.Text.Models;

public sealed record ExternalEntry(string Kind, string Relation, string Text);
