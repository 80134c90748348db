/*
 * Contracts for the lecturer kit and family matrix PDF exports, each a single Export call from
 * request to result.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Documents;
using BaikaPro.Core.Extensions;
using BaikaPro.Core.Licensing;
using BaikaPro.Core.Serialization;
using BaikaPro.Core.Relations;
using BaikaPro.Core.Subject;
using BaikaPro.Rulesets.Baika.Pro;
using BaikaPro.Text.Pdf;

namespace BaikaPro.Application.Operations;

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}

public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}
