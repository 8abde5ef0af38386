/*
 * Declares a validator that checks one data row against grouped cell rules. After the check,
 * HasErrors and Errors expose what it found.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Norrador.Core.DataImport.Validation.Abstractions
{
    [SuppressMessage("ReSharper", "UnusedTypeParameter")]
    [UsedImplicitly]
    public interface IDataRowValidator
    {
        bool HasErrors { get; }

        IReadOnlyList<ValidationError> Errors { get; }

        Task ValidateAsync(
            DataRow row,
            IReadOnlyDictionary<RuleGroup, List<IAsyncCellValidationRule>> rules,
            CancellationToken token);
    }
}
