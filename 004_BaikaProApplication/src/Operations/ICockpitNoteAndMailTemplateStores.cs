/*
 * Holds a per-customer note store with full create, read, update and delete, and a mail template
 * store that is handled as one set.
 */
using BaikaPro.Core.Domain;
using System.Security.Cryptography;

namespace BaikaPro.Application.Operations;

/// <summary>
/// Notes are grouped by customerId. Update takes a whole entry, Delete needs only the entry id, and
/// DeleteAll clears one customer's notes.
/// </summary>
public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);

    void Append(string customerId, CockpitNoteEntry entry);

    void Update(string customerId, CockpitNoteEntry entry);

    void Delete(string customerId, string entryId);

    void DeleteAll(string customerId);
}

/// <summary>
/// Unlike the note and history stores, templates have no customer key and are loaded and saved as
/// one set.
/// </summary>
public interface IMailTemplateStore
{
    MailTemplateSet Load();

    void Save(MailTemplateSet templates);
}
