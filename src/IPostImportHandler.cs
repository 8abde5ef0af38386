/*
 * Declares a handler that takes the signed import file's model and a collection of record
 * identifiers, and returns no result beyond completion.
 */
using Norrador.Core.DataImport.Models;

namespace Norrador.Core.DataImport
{
    public interface IPostImportHandler<TView, in TId>
        where TView : BaseDataImportView
        where TId : struct
    {
        Task HandleAsync(
            SignedFileModel importFileModel,
            IReadOnlyCollection<TId> recordIds,
            CancellationToken token);
    }
}
