/*
 * Picks premium batch reading targets from customers and names those it skips, builds the
 * premium-only tool notice, and declares the request and result records for calendar PDFs.
 * SelectTargets narrows the customers to the chosen IDs when any are given, then routes each
 * customer by whether its birth date is set, keeping input order.
 */
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;

namespace BaikaPro.Application.Operations;

public sealed record PremiumBatchTarget(string CustomerId, string DisplayName, DateOnly BirthDate, Gender Gender);

public static class PremiumBatchPlanner
{
    public sealed record SelectionResult(IReadOnlyList<PremiumBatchTarget> Targets, IReadOnlyList<string> SkippedNames);

    public static SelectionResult SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, DateOnly BirthDate, Gender Gender)> customers,
        IReadOnlyCollection<string>? selectedCustomerIds = null)
    {
        // A null or empty ID collection selects every customer, not none, and an ID that matches
        // no customer adds nothing.
        var source = selectedCustomerIds is { Count: > 0 }
            ? customers.Where(c => selectedCustomerIds.Contains(c.CustomerId))
            : customers;
        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        foreach (var customer in source)
        {
            // The default DateOnly, 0001-01-01, means a missing birth date, so that customer is
            // reported as skipped instead of being read.
            if (customer.BirthDate == default)
            {
                // A blank or whitespace display name falls back to the customer ID.
                skipped.Add(string.IsNullOrWhiteSpace(customer.DisplayName) ? customer.CustomerId : customer.DisplayName);
                continue;
            }

            targets.Add(new PremiumBatchTarget(customer.CustomerId, customer.DisplayName, customer.BirthDate, customer.Gender));
        }

        return new SelectionResult(targets, skipped);
    }
}

public static class BaikaProTools
{
    /// <summary>
    /// Puts the tool name unchanged in front of a fixed Japanese notice.
    /// </summary>
    public static string PremiumOnlyMessage(string toolName)
        => $"{toolName}はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
}

public sealed record BaikaToolsSubject(ReadingSubject Subject, DateTime BirthJst, bool BirthTimeKnown)
{
}

public sealed record BaikaCalendarPdfRequest(
    string CustomerName,
    int Year,
    int Month,
    BaikaPro.Rulesets.BaikaProfile Profile,
    string OutputDirectory,
    PractitionerProfile? Practitioner = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record BaikaCalendarPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
