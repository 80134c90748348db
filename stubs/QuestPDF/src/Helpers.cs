/*
 * Stand-in for QuestPDF (not used here): the named colours of QuestPDF.Helpers that the report
 * code uses.
 */
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public static class Colors
{
    public static readonly Color White = "#FFFFFF";
}
