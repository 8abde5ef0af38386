/*
 * Base row model for imports: it keeps the sheet row number and gathers every validation failure
 * for that row, and a row counts as valid only while no failure has been added.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Results;
using JetBrains.Annotations;

namespace Norrador.Core.DataImport;

public class BaseDataImportView
{
    private readonly List<ValidationFailure> _failures = new();

    protected BaseDataImportView(int rowNumber)
    {
        RowNumber = rowNumber;
    }

    [UsedImplicitly]
    public int RowNumber { get; }

    internal void AddValidationFailures(IEnumerable<ValidationFailure> failures)
    {
        _failures.AddRange(failures);
    }

    /// <summary>
    ///     задать бизнес-ошибку строки
    /// </summary>
    public void SetBusinessValidationFailure(ValidationFailure failure)
    {
        _failures.Add(failure);
    }

    /// <summary>
    /// Returns the backing list itself, so entries added through it also change IsValid.
    /// </summary>
    public List<ValidationFailure> GetValidationFailures()
    {
        return _failures;
    }

    public bool IsValid()
    {
        return !_failures.Any();
    }
}
