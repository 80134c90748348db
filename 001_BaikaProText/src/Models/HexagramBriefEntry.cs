/*
 * Sealed record pairing an integer No and a Name with their text, compared by value.
 */
namespace BaikaPro.Text.Models;

public sealed record HexagramBriefEntry(int No, string Name, string Text);
