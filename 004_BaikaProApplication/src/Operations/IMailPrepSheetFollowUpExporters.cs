/*
 * Contracts for three PDF exports: a mail reading, a preparation sheet and a follow-up
 * letter. Each has one Export call from its own request type to its own result type.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core;
using BaikaPro.Core.Domain;
using System.IO.Compression;

namespace BaikaPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}

public interface IFollowUpLetterPdfExporter
{
    FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request);
}
