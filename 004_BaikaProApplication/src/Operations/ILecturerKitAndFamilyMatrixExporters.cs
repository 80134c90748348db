/*
 * Contracts for the lecturer kit and family matrix PDF exports, each a single Export call from
 * request to result.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core;
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations;

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}

public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}
