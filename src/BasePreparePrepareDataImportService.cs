/*
 * Reads a spreadsheet stream into a data set through a reader the subclass supplies, takes the
 * sheet named by TableName, checks its header row against the view definition, and turns each
 * remaining row into a TView. Sheet-level problems (missing sheet, empty sheet, wrong headers)
 * come back as failures with no records, while row-level problems are stored on each record. Both
 * public methods rewind the stream first, so the same stream can be read again later, for example
 * to build an error file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;
using FluentValidation;
using FluentValidation.Results;
using JetBrains.Annotations;
using Norrador.Core.Extensions.StringExtensions;

namespace Norrador.Core.DataImport;

public abstract class BasePreparePrepareDataImportService<TView> : IPrepareDataImportService<TView>
    where TView : BaseDataImportView
{
    private readonly IValidator<TView> _validator;
    private readonly IViewDefinitionService<TView> _viewDefinitionService;

    protected BasePreparePrepareDataImportService(IValidator<TView> validator,
        IViewDefinitionService<TView> viewDefinitionService)
    {
        _validator = validator;
        _viewDefinitionService = viewDefinitionService;
    }

    protected abstract string TableName { get; }

    /// <summary>
    ///     Действующий формат файла
    /// </summary>
    public abstract SupportedImportFileType ImportFileType { get; }

    protected abstract IExcelDataReader GetExcelDataReader(Stream stream);

    public DataTable GetTable(Stream stream)
    {
        stream.Seek(0, SeekOrigin.Begin);

        var reader = GetExcelDataReader(stream);
        var dataSet = reader.AsDataSet();
        // A missing sheet yields an empty table rather than null.
        return dataSet.Tables[TableName] ?? new DataTable();
    }

    public (List<ValidationFailure> ValidationResults, List<TView> Models) PrepareData(Stream stream)
    {
        stream.Seek(0, SeekOrigin.Begin);

        var reader = GetExcelDataReader(stream);
        List<ValidationFailure> failures = new();
        List<TView> records = new();

        var dataSet = reader.AsDataSet();


        if (!dataSet.Tables.Contains(TableName))
        {
            failures.Add(new ValidationFailure("requiredSheetNotFound",
                $"Обязательный лист '{TableName}' не найден в документе"));
            return (failures, records);
        }

        var dataSheet = dataSet.Tables[TableName];

        if (dataSheet.Rows.Count == 0)
        {
            failures.Add(new ValidationFailure("headers", "Файл не соответствует шаблону"));
            return (failures, records);
        }

        // Row 0 of the sheet is treated as the header row here, while the data rows skip
        // HeaderRowCount rows.
        HeaderValidation(dataSheet.Rows[0], failures);

        if (failures.Any())
        {
            return (failures, records);
        }

        // Row numbers start at HeaderRowCount: with the default of 1, the first data row (index 0)
        // gets row number 1.
        var rowsToHandle = GetRowsWithoutHeader(dataSheet)
            .Select((dataRow, index) => (dataRow, rowNumber: index + _viewDefinitionService.HeaderRowCount))
            .ToArray();

        // Select is lazy, so RowHandle runs for each row only when AddRange enumerates it.
        var result = rowsToHandle.Select(x =>
            RowHandle(x.dataRow, x.rowNumber));

        records.AddRange(result);

        return (failures, records);
    }

    private TView RowHandle(DataRow dataRow, int rowNumber)
    {
        TView record = _viewDefinitionService.FillRecord(dataRow, rowNumber);

        // A header's position in the ordered list is used as its column index. A required cell
        // counts as unfilled when its value is null or its text is empty or whitespace, which also
        // covers DBNull cells.
        var unfilledRequiredCells = _viewDefinitionService.GetOrderedColumnHeaders()
            .Select((item, index) => (item, index)).Where(x => x.item.IsRequired)
            .Where(x => dataRow.ItemArray[x.index]?.ToString().IsNullOrWhiteSpace() ?? true)
            .Select(x => x.item)
            .ToList();

        if (unfilledRequiredCells.Any())
        {
            var exceptionMessage = BuildRequiredFieldsNotFilledMessage(unfilledRequiredCells);
            record.SetBusinessValidationFailure(
                new ValidationFailure($"row {rowNumber}", exceptionMessage));
        }

        // Validator errors are added after the required-field failure, so one record can carry
        // both.
        var validationResult = _validator.Validate(record);
        if (!validationResult.IsValid)
        {
            record.AddValidationFailures(validationResult.Errors);
        }

        return record;
    }

    /// <summary>
    /// For headers Name and Code the result is the prefix followed by " 'Name', 'Code'", with the
    /// trailing comma trimmed. It throws on an empty list, so RowHandle calls it only after finding
    /// a missing cell.
    /// </summary>
    private static string BuildRequiredFieldsNotFilledMessage(List<CellDefinition> cells)
    {
        if (!cells.Any())
        {
            throw new InvalidOperationException("Отстутствуют незаполненные поля!");
        }

        var exceptionMessageBuilder = new StringBuilder();
        exceptionMessageBuilder.Append(
            "Не заполнены обязательные поля:");

        foreach (var cell in cells)
        {
            exceptionMessageBuilder.Append($" '{cell.HeaderName}',");
        }

        exceptionMessageBuilder.Remove(exceptionMessageBuilder.Length - 1, 1);

        return exceptionMessageBuilder.ToString();
    }

    private void HeaderValidation(DataRow headerRow, ICollection<ValidationFailure> failures)
    {
        // Counts the non-empty header cells, and this count must equal the defined header count
        // before any names are compared.
        int headerRowLength = headerRow.ItemArray.Count(x => x is not DBNull);

        int headersCount = _viewDefinitionService.GetOrderedColumnHeaders().Count;
        if (!headerRowLength.Equals(headersCount))
        {
            failures.Add(new ValidationFailure("headers", "Файл не соответствует шаблону"));
            return;
        }

        // Compares the first headerRowLength cells with the defined headers by position, ignoring
        // case and surrounding spaces, and any mismatch fails the whole file.
        var hasWrongHeader = Enumerable.Range(0, headerRowLength)
            .Select(i => new { i, header = _viewDefinitionService.GetOrderedColumnHeaders()[i] })
            .Select(x => headerRow[x.i].ToString()!.ToLowerInvariant().Trim()
                .Equals(x.header.HeaderName.ToLowerInvariant().Trim()))
            .Select(isEquals => !isEquals)
            .Any(isWrong => isWrong);

        if (hasWrongHeader)
        {
            failures.Add(new ValidationFailure("headers", "Файл не соответствует шаблону"));
        }
    }

    private IEnumerable<DataRow> GetRowsWithoutHeader(DataTable table)
    {
        return table.Rows.Cast<DataRow>().Skip(_viewDefinitionService.HeaderRowCount);
    }
}
