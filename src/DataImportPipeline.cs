/*
 * Runs an import end to end, taking a file either from an upload or from file storage by id and
 * picking the prepare service by file extension. It turns the rows into records, hands all of them
 * to the business handler, and collects sheet, row and import-level problems. When any problem
 * exists, it uploads an error file if some row is invalid and then throws a ValidationException
 * carrying every failure, including the error file link. Otherwise it returns the number of
 * imported ids, and the signed path also passes those ids to a post-import handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;
using Norrador.Core.DataImport.Models;
using Norrador.Core.Extensions.EnumerableExtensions;
using Norrador.Core.FileStorage.Version1;
using Norrador.Core.Hosting.Extensions;

namespace Norrador.Core.DataImport;

[UsedImplicitly]
public sealed class DataImportPipeline<TView, TId> : IDataImportPipeline<TView, TId>
    where TView : BaseDataImportView
    where TId : struct
{
    private readonly IBusinessHandleService<TView, TId> _businessHandleService;
    private readonly IFileStorageClientV1 _fileStorageClient;
    private readonly ImportErrorFileServiceFactory<TView> _importErrorFileServiceFactory;
    private readonly IPostImportHandler<TView, TId> _postImportHandler;
    private readonly PreparePrepareDataImportServiceFactory<TView> _prepareDataImportServiceFactory;
    private readonly IValidator<IFormFile> _validator;

    public DataImportPipeline(
        IValidator<IFormFile> validator,
        PreparePrepareDataImportServiceFactory<TView> prepareDataImportServiceFactory,
        IBusinessHandleService<TView, TId> businessHandleService, 
        ImportErrorFileServiceFactory<TView> importErrorFileServiceFactory,
        IFileStorageClientV1 fileStorageClient, 
        IPostImportHandler<TView, TId> postImportHandler
    )
    {
        _validator = validator;
        _prepareDataImportServiceFactory = prepareDataImportServiceFactory;
        _businessHandleService = businessHandleService;
        _importErrorFileServiceFactory = importErrorFileServiceFactory;
        _fileStorageClient = fileStorageClient;
        _postImportHandler = postImportHandler;
    }


    public async Task<int> ImportAsync(IFormFile file, string storageShareDirectory, CancellationToken token)
    {
        // Validation of the upload throws before the stream is opened.
        await _validator.ValidateAndThrowAsync(file, token).ConfigureAwait(false);

        Stream importFileStream = file.OpenReadStream();

        try
        {
            var importedRecordIds = await ProcessImportAsync(importFileStream, file.FileName, storageShareDirectory, token);
            return importedRecordIds.Count;
        }
        finally
        {
            await importFileStream.DisposeAsync();
        }
    }

    public async Task<int> ImportSignedAsync(Guid signedFileId, string importStorageDirectory, string errorStorageDirectory, CancellationToken token)
    {
        var importFileDefinition = await GetImportFileDefinitionAsync(signedFileId, importStorageDirectory, token);

        var importFileModel = SignedFileModel.CreateFromFileDefinition(importFileDefinition);
        // The download is copied into memory because later steps seek back to the start of the
        // stream more than once.
        var importFileStream = await DownloadFileToMemoryAsync(importFileDefinition, importStorageDirectory, token);

        try
        {
            var importedIds = await ProcessImportAsync(importFileStream, importFileDefinition.FileName, errorStorageDirectory, token);

            // Runs only when processing did not throw, so it never sees a partly failed import.
            await _postImportHandler.HandleAsync(importFileModel, importedIds, token);

            return importedIds.Count;
        }
        finally
        {
            importFileStream.Dispose();
        }
    }

    private async Task<MemoryStream> DownloadFileToMemoryAsync(FileDefinitionV1Dto importFileDefinition, string importStorageDirectory, CancellationToken token)
    {
        await using var stream = await _fileStorageClient.DownloadAsync(
            new DownloadParameters
            {
                FileId = importFileDefinition.FileId,
                ShareName = importStorageDirectory,
                UseOptionsUser = true
            },
            token);

        var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream, token);
        // Rewound so that reading starts at the first byte.
        memoryStream.Position = 0;
        return memoryStream;
    }

    private async Task<FileDefinitionV1Dto> GetImportFileDefinitionAsync(Guid signedFileId, string importStorageDirectory, CancellationToken token)
    {
        var getInfoResponse = await _fileStorageClient.GetInfoAsync(new GetInfoRequest
        {
            Filter = new ListFilterDto
            {
                FileIds = new[] { signedFileId }
            },
            Skip = 0,
            Take = 1,
            UseOptionsUser = true,
            ShareName = importStorageDirectory
        }, token);

        // If no file matches the id in that share, the import stops with a validation exception.
        if (getInfoResponse.Items.IsNullOrEmpty())
        {
            throw ExceptionExtensions.CreateValidationException($"Импортируемый файл с id=[{signedFileId}] в директории [{importStorageDirectory}]");
        }

        return getInfoResponse.Items.First();
    }

    private async Task<IReadOnlyCollection<TId>> ProcessImportAsync(Stream importFileStream, string importFileName, string errorShareDirectory, CancellationToken token)
    {
        // The extension match is exact: ".xlsx" and ".csv" are accepted, and any other text,
        // including ".CSV", throws InvalidOperationException.
        var supportedType = GetImportType(Path.GetExtension(importFileName));

        var (failures, records) = _prepareDataImportServiceFactory
            .Create(supportedType)
            .PrepareData(importFileStream);

        // All records go to the business handler, including those that already carry row failures.
        var importedRecordIds = await _businessHandleService.HandleDataAsync(records, token).ConfigureAwait(false);

        // Example: 5 records with 3 ids returned adds the message with 3 and 5, while 0 ids adds
        // the all-data message instead.
        if (!importedRecordIds.Any())
        {
            failures.Add(new ValidationFailure("allDataIncorrect",
                "Проверьте корректность данных в файле"));
        }
        else if (importedRecordIds.Count != records.Count)
        {
            failures.Add(new ValidationFailure("partDataIncorrect",
                $"Успешно загружено {importedRecordIds.Count} из {records.Count} записей"));
        }

        // The error file is built from the same stream, which the error service rewinds. Its link
        // is added as a failure so it reaches the caller inside the exception.
        if (records.Any(x => x.IsValid() is false))
        {
            var fileWithErrorsCreateResult = await _importErrorFileServiceFactory
                .Create(supportedType)
                .CreateFileWithErrorsAsync(importFileStream, records, errorShareDirectory, token)
                .ConfigureAwait(false);

            failures.Add(new ValidationFailure("errorFileLink",
                fileWithErrorsCreateResult.Link));
        }

        // Any failure, even a partial-success notice, makes the method throw. So ids are returned
        // only when their count is nonzero, equals the record count, and no failure of any kind
        // was raised.
        if (failures.Any())
        {
            throw new ValidationException(failures);
        }

        return importedRecordIds;
    }

    private static SupportedImportFileType GetImportType(string extension)
    {
        return extension switch
        {
            ".xlsx" => SupportedImportFileType.Xlsx,
            ".csv" => SupportedImportFileType.Csv,
            _ => throw new InvalidOperationException()
        };
    }
}
