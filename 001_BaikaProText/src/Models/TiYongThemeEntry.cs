/*
 * Sealed positional record whose value equality compares Relation, Theme and Text together.
 */
namespace BaikaPro.Text.Models;

public sealed record TiYongThemeEntry(string Relation, string Theme, string Text);
