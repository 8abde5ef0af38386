/*
 * CSV variant of the prepare service: it reads the stream with ExcelDataReader's CSV reader and
 * looks up the data under the fixed table name "Table1".
 */
using System.IO;
using ExcelDataReader;
using FluentValidation;
using JetBrains.Annotations;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport;

[UsedImplicitly]
public class CsvPreparePrepareDataImportService<TView> : BasePreparePrepareDataImportService<TView>
    where TView : BaseDataImportView
{
    private const string DefaultCsvTableName = "Table1";

    public CsvPreparePrepareDataImportService(IFileStorageClientV1 fileStorageClient, IValidator<TView> validator,
        IViewDefinitionService<TView> viewDefinitionService) : base(validator, viewDefinitionService)
    {
    }

    protected override string TableName => DefaultCsvTableName;

    /// <summary>
    /// The factories match this value against the file type derived from the extension.
    /// </summary>
    public override SupportedImportFileType ImportFileType => SupportedImportFileType.Csv;

    protected override IExcelDataReader GetExcelDataReader(Stream stream)
    {
        return ExcelReaderFactory.CreateCsvReader(stream);
    }
}
