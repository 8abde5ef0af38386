/*
 * Declares a reader for one import file type that turns a stream into a raw data table, or into
 * typed models paired with validation failures.
 */
using System.Data;
using FluentValidation.Results;
using JetBrains.Annotations;

namespace Norrador.Core.DataImport
{
    public interface IPrepareDataImportService<TView> where TView : BaseDataImportView
    {
        [UsedImplicitly]
        SupportedImportFileType ImportFileType { get; }

        (List<ValidationFailure> ValidationResults, List<TView> Models) PrepareData(Stream stream);

        DataTable GetTable(Stream stream);
    }
}
