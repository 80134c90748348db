/*
 * Holds one trigram's attributes as display text, plus its list of images for the card.
 */
namespace BaikaPro.Application.Operations;

public sealed record SnsTrigramImageCard(
    DateOnly Date,
    string Weekday,
    string TrigramName,
    string Reading,
    string Element,
    string Nature,
    string Direction,
    string Branches,
    IReadOnlyList<string> Images);
