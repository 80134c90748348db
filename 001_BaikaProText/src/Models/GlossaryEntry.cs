/*
 * Defines an immutable value record that pairs a glossary term with its meaning.
 */
namespace BaikaPro.Text.Models;

public sealed record GlossaryEntry(string Term, string Meaning);
