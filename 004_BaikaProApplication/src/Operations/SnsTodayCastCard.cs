/*
 * Holds one day's cast as display text, from the hexagram name to the mutual and changed
 * hexagrams.
 */
namespace BaikaPro.Application.Operations;

public sealed record SnsTodayCastCard(
    DateOnly Date,
    string Weekday,
    string LunarLabel,
    string HexagramName,
    string HexagramReading,
    string UpperLower,
    string MovingLine,
    string Keyword,
    string Mutual,
    string Changed);
