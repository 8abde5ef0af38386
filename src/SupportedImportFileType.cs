/*
 * Lists the file formats that import readers and error-file writers declare they handle.
 */
namespace Norrador.Core.DataImport
{
    public enum SupportedImportFileType
    {
        Xlsx,
        Csv,
    }
}
