/*
 * Carries a card's ti and yong labels, their relation and its meaning, and WangShuai as text.
 */
namespace BaikaPro.Application.Operations;

public sealed record SnsTiYongCard(
    DateOnly Date,
    string Weekday,
    string HexagramName,
    string TiLabel,
    string YongLabel,
    string TiPosition,
    string Relation,
    string RelationMeaning,
    string WangShuai);
