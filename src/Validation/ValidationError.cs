/*
 * Holds one failed rule's message and the column index it was checked on.
 */
namespace Norrador.Core.DataImport.Validation
{
    public sealed record ValidationError(int ColumnIndex, string Message);
}
