/*
 * Sealed two-string record; Element and Text cannot be reassigned after the record is created.
 */
namespace BaikaPro.Text.Models;

public sealed record TimingEntry(string Element, string Text);
