/*
 * Declares a factory that asynchronously builds, from input of any type, the grouped cell rules
 * that a row validator consumes.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Norrador.Core.DataImport.Validation.Abstractions
{
    [SuppressMessage("ReSharper", "UnusedTypeParameter")]
    [UsedImplicitly]
    public interface IRuleFactory
    {
        Task<IReadOnlyDictionary<RuleGroup, List<IAsyncCellValidationRule>>> CreateAsync<T>(
            T data,
            CancellationToken token);
    }
}
