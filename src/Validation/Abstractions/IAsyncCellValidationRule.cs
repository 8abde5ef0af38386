/*
 * Declares an async check of one cell in a data row, paired with its failure message.
 */
using System.Data;

namespace Norrador.Core.DataImport.Validation.Abstractions
{
    public interface IAsyncCellValidationRule
    {
        Task<bool> IsValidAsync(DataRow row, int columnIndex, CancellationToken token);

        string Message { get; }
    }
}
