/*
 * Contracts for ICS calendar export and for a per-customer cast history that is read whole and
 * grows by appending.
 */

namespace BaikaPro.Application.Operations;

public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}

public interface ICastHistoryStore
{
    IReadOnlyList<BaikaCastHistoryEntry> Load(string customerId);

    /// <summary>
    /// Append is the only write offered, so entries cannot be edited or removed through this
    /// contract.
    /// </summary>
    void Append(string customerId, BaikaCastHistoryEntry entry);
}
