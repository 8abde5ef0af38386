/*
 * Builds a CSV copy of an imported CSV file with an extra errors column and uploads it to file
 * storage. It rereads the original stream through the CSV prepare service and pairs each data row
 * with the record at the same position. It then joins that record's failure messages into the new
 * cell and returns the stored file's definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport;

public class CsvImportErrorFileService<TView> : IImportErrorFileService<TView> where TView : BaseDataImportView
{
    private const string Errors = "Список ошибок";
    private readonly IFileStorageClientV1 _fileStorageClient;
    private readonly PreparePrepareDataImportServiceFactory<TView> _prepareDataImportServiceFactory;
    private readonly IViewDefinitionService<TView> _viewDefinitionService;

    public CsvImportErrorFileService(IViewDefinitionService<TView> viewDefinitionService,
        IFileStorageClientV1 fileStorageClient, PreparePrepareDataImportServiceFactory<TView> prepareDataImportServiceFactory)
    {
        _viewDefinitionService = viewDefinitionService;
        _fileStorageClient = fileStorageClient;
        _prepareDataImportServiceFactory = prepareDataImportServiceFactory;
    }

    public SupportedImportFileType ImportFileType => SupportedImportFileType.Csv;

    public async Task<FileDefinitionV1Dto> CreateFileWithErrorsAsync(Stream originalFileStream, List<TView> records, string shareName, CancellationToken token)
    {
        var headers = _viewDefinitionService.GetOrderedColumnHeaders().Select(x => x.HeaderName).ToList();

        // The extra column goes after the defined headers, so it lines up with the error cell
        // appended to each row.
        headers.Add(Errors);

        originalFileStream.Seek(0, SeekOrigin.Begin);

        var originalFileTable = _prepareDataImportServiceFactory.Create(SupportedImportFileType.Csv).GetTable(originalFileStream);

        var rows = new List<string[]>();

        // Row 0 is the header, so sheet row i pairs with records[i - 1]. This relies on the
        // records list holding one entry per data row, in sheet order.
        for (var i = 1; i < originalFileTable.Rows.Count; i++)
        {
            var row = new List<string>();
            row.AddRange(originalFileTable.Rows[i].ItemArray.Select(x => x?.ToString() ?? string.Empty));
            var combinedErrors = string.Join(
                Environment.NewLine,
                records[i - 1].GetValidationFailures().Select(x => x.ErrorMessage)
            );

            // Messages are joined with newlines; the writer quotes such a cell, so they stay in a
            // single cell.
            row.Add(combinedErrors);

            rows.Add(row.ToArray());
        }

        var fileWithErrorsStream = CsvHelper.CreateCsv(headers, rows);
        fileWithErrorsStream.Seek(0, SeekOrigin.Begin);

        var uploadResult = await _fileStorageClient.UploadNewFileAsync(
            new UploadNewFileParameters
            {
                FileName = "errors.csv",
                ShareName = shareName,
                FileData = fileWithErrorsStream,
                UseOptionsUser = true
            },
            token);

        // Closes the caller's stream after the upload, so it cannot be read again afterwards.
        originalFileStream.Close();

        return uploadResult;
    }
}
