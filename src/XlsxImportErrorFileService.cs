/*
 * Copies the original xlsx into memory and opens the sheet named by the view definition. It adds
 * an error header cell to the first row. Every later row whose number matches a record gets a cell
 * joining that record's validation messages and is made taller to fit them. Once the document is
 * saved, the copy is uploaded to the given share and its file definition is returned.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport
{
    public class XlsxImportErrorFileService<TView> : IImportErrorFileService<TView>
        where TView : BaseDataImportView
    {
        private const string Errors = "Список ошибок";

        private readonly IViewDefinitionService<TView> _viewDefinitionService;

        private readonly IFileStorageClientV1 _fileStorageClient;

        private const int LineHeight = 17;

        public XlsxImportErrorFileService(
            IViewDefinitionService<TView> viewDefinitionService,
            IFileStorageClientV1 fileStorageClient)
        {
            _viewDefinitionService = viewDefinitionService;
            _fileStorageClient = fileStorageClient;
        }

        public SupportedImportFileType ImportFileType => SupportedImportFileType.Xlsx;

        public async Task<FileDefinitionV1Dto> CreateFileWithErrorsAsync(
            Stream originalFileStream,
            List<TView> records,
            string shareName,
            CancellationToken token)
        {
            using var errorFileStream = new MemoryStream();
            // The stream must be seekable. It is rewound so the copy starts at its beginning
            // whatever was read from it before.
            originalFileStream.Seek(0, SeekOrigin.Begin);
            await originalFileStream.CopyToAsync(errorFileStream, token);

            // Disposing the document at the end of this block saves the edits into
            // errorFileStream, before ToArray reads it below.
            using (var spreadsheetDocument = SpreadsheetDocument.Open(errorFileStream, true))
            {
                var workbookPart = spreadsheetDocument.WorkbookPart!;
                // First throws InvalidOperationException when no sheet has the configured data
                // sheet name.
                var sheet = workbookPart.Workbook.Descendants<Sheet>()
                    .First(x => x.Name == _viewDefinitionService.DataSheetName);

                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id!);
                var worksheet = worksheetPart.Worksheet;
                var sheetData = worksheet.GetFirstChild<SheetData>()!;

                var headerRow = sheetData.Elements<Row>().FirstOrDefault();
                // When the sheet has no rows, no header is added. The header cell is appended
                // without a CellReference.
                headerRow?.Append(
                    new Cell
                    {
                        DataType = CellValues.InlineString,
                        InlineString = new InlineString(new Text(Errors)),
                    });

                // Rows with records passed the header check, so the header holds the template's
                // columns from A and the error column is the next one. Data rows do not store
                // their empty trailing cells, so their error cells name that column.
                var errorColumn = string.Empty;
                // Turns header count + 1 into base-26 column letters with no zero digit. With 3
                // headers, 4 gives D. With 26 headers, 27 gives A, then (27-1)/26 = 1 gives
                // another A, so the result is AA; 52 gives AZ.
                for (var number = _viewDefinitionService.GetOrderedColumnHeaders().Count + 1; number > 0; number = (number - 1) / 26)
                {
                    errorColumn = (char)('A' + (number - 1) % 26) + errorColumn;
                }

                foreach (var sheetRow in sheetData.Elements<Row>().Skip(1))
                {
                    // RowNumber counts sheet rows from 0, so a record matches the sheet row whose
                    // 1-based RowIndex is one more. A row with no RowIndex maps to -1.
                    var rowNumber = (int)(sheetRow.RowIndex?.Value ?? 0) - 1;
                    // This is a linear search per row. A record with no matching sheet row gets no
                    // cell, and a sheet row with no matching record is left unchanged.
                    var record = records.FirstOrDefault(x => x.RowNumber == rowNumber);
                    if (record is null)
                    {
                        continue;
                    }

                    var errorMessages = record.GetValidationFailures()
                        .Select(x => x.ErrorMessage)
                        .ToList();

                    // A matched record with no failures still gets a cell, holding an empty
                    // string.
                    sheetRow.Append(
                        new Cell
                        {
                            CellReference = errorColumn + sheetRow.RowIndex!.Value,
                            DataType = CellValues.InlineString,
                            InlineString = new InlineString(new Text(string.Join(Environment.NewLine, errorMessages))),
                        });

                    // Height is LineHeight per message, so three messages give 51. With no
                    // messages, one line height of 17 is kept.
                    sheetRow.Height = LineHeight * Math.Max(errorMessages.Count, 1);
                    sheetRow.CustomHeight = true;
                }
            }

            // The file goes to the share root, since directoryName is null. Its name embeds the
            // local time to the second.
            return await _fileStorageClient.UploadAsync(
                shareName: shareName,
                directoryName: null,
                fileName: $"errors_{DateTime.Now:dd.MM.yyyy_HH:mm:ss}.xlsx",
                new FileContentV1(
                    errorFileStream.ToArray()),
                token: token);
        }
    }
}
