/*
 * Two-string sealed record; instances with equal State and Text compare equal.
 */
namespace BaikaPro.Text.Models;

public sealed record WangShuaiEntry(string State, string Text);
