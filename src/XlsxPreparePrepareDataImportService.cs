/*
 * Specializes the base reader for xlsx files. It reads through ExcelDataReader's OpenXml reader
 * and uses the data sheet name from the view definition as the table name, passing the validator
 * and view definition to the base class.
 */
using ExcelDataReader;
using FluentValidation;

namespace Norrador.Core.DataImport
{
    public class XlsxPreparePrepareDataImportService<TView> : BasePreparePrepareDataImportService<TView>
        where TView : BaseDataImportView
    {
        public XlsxPreparePrepareDataImportService(
            IValidator<TView> validator,
            IViewDefinitionService<TView> viewDefinitionService)
            : base(
                validator,
                viewDefinitionService)
        {
            TableName = viewDefinitionService.DataSheetName;
        }

        protected override string TableName { get; }

        public override SupportedImportFileType ImportFileType => SupportedImportFileType.Xlsx;

        /// <summary>
        /// ExcelDataReader depends on the code page encodings that AddNorradorDataImport registers.
        /// </summary>
        protected override IExcelDataReader GetExcelDataReader(Stream stream) => ExcelReaderFactory.CreateOpenXmlReader(stream);
    }
}
