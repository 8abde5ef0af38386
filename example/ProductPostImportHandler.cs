/*
 * Takes a signed import file and the ids of the records it produced, keeps both in properties for
 * the caller to read, and writes the file, signer, signature and ids to the console.
 */
using Norrador.Core.DataImport.Models;

namespace Norrador.Core.DataImport.Example;

/// <summary>
/// Prints the signed file and the ids it gets, and keeps them for the caller.
/// </summary>
public class ProductPostImportHandler : IPostImportHandler<ProductView, Guid>
{
    public SignedFileModel? ImportFileModel { get; private set; }

    /// <summary>
    /// Starts as an empty array, so reading it before HandleAsync runs gives no ids rather than
    /// null.
    /// </summary>
    public IReadOnlyCollection<Guid> RecordIds { get; private set; } = Array.Empty<Guid>();

    public Task HandleAsync(SignedFileModel importFileModel, IReadOnlyCollection<Guid> recordIds, CancellationToken token)
    {
        ImportFileModel = importFileModel;
        RecordIds = recordIds;
        Console.WriteLine($"Подписанный файл {importFileModel.StorageFileId}: подписал {importFileModel.SignedUserId}, " +
                          $"подпись {importFileModel.StorageSignatureFileId}");
        Console.WriteLine($"Загруженные записи: {string.Join(", ", recordIds)}");
        return Task.CompletedTask;
    }
}
