/*
 * Immutable note row in which DisplayText is passed in separately and is never derived from Text
 * here.
 */
using System;

namespace BaikaPro.Presentation.ViewModels;

public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
