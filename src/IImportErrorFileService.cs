/*
 * Declares a service for one import file type that builds a copy of the original file carrying
 * each record's errors, placed in a named share, and returns its file definition.
 */
using JetBrains.Annotations;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport
{
    public interface IImportErrorFileService<TView> where TView : BaseDataImportView
    {
        [UsedImplicitly]
        SupportedImportFileType ImportFileType { get; }

        Task<FileDefinitionV1Dto> CreateFileWithErrorsAsync(
            Stream originalFileStream,
            List<TView> records,
            string shareName,
            CancellationToken token);
    }
}
