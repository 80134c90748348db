/*
 * Records pairing a presentation theme with a label, and one role row's texts.
 */
using BaikaPro.Presentation.Navigation;

namespace BaikaPro.Presentation.ViewModels;

public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);

public sealed record PresentationRoleRow(string Role, string Trigram, string RelationAndState);
