using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;

namespace Norrador.Core.DataImport
{
    /// <summary>
    /// Entry point of an import. The int result is returned by both methods below.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedTypeParameter")]
    [UsedImplicitly]
    public interface IDataImportPipeline<[UsedImplicitly] TView, [UsedImplicitly] TId> where TId : struct
    {
        /// <summary>
        /// Метод импорта файла
        /// </summary>
        /// <param name="file">Файл для импорта данных</param>
        /// <param name="storageShareDirectory">Папка в файловом сервере для загрузки файла</param>
        [UsedImplicitly]
        Task<int> ImportAsync(
            IFormFile file,
            string storageShareDirectory,
            CancellationToken token);

        /// <summary>
        /// Метод импорта с логикой загрузки подписанного файла с диска файловой системы
        /// </summary>
        /// <param name="signedFileId">Идентификатор подписанного ЭЦП файла в файловом хранилище</param>
        /// <param name="importStorageDirectory">Папка в файловом сервере для загрузки файла</param>
        /// <param name="errorStorageDirectory">Папка в файловом сервере, куда будет загружен конечный файл с результатами проверки</param>
        [UsedImplicitly]
        Task<int> ImportSignedAsync(
            Guid signedFileId,
            string importStorageDirectory,
            string errorStorageDirectory,
            CancellationToken token);
    }
}
