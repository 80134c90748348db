/*
 * Immutable record for one reading section; two instances with the same heading and body compare
 * equal.
 */
namespace BaikaPro.Presentation.ViewModels;

public sealed record CockpitReadingSection(string Heading, string Body);
