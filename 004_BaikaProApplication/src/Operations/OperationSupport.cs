/*
 * Shared constants: ids and display names for two premium-only design themes, and the member-count
 * range for the family matrix.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core;
using BaikaPro.Core.Domain;
using System.Security.Cryptography;

namespace BaikaPro.Application.Operations;

public static class BaikaPremiumDesignThemeCatalog
{
    /// <summary>
    /// The id is the key used in code; the display name carries its premium marker inside the text
    /// itself.
    /// </summary>
    public const string KoubaiId = "koubai";
    public const string KoubaiDisplayName = "紅梅（プレミアム限定）";

    public const string SeijiId = "seiji";
    public const string SeijiDisplayName = "青磁（プレミアム限定）";
}

/// <summary>
/// These are plain constants that nothing here enforces, so callers must check a member count
/// against them, for example 3 to 6 members.
/// </summary>
public static class FamilyMatrixLimits
{
    public const int MinMembers = 3;
    public const int MaxMembers = 6;
}
