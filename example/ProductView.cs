/*
 * Wires a three-column product sheet into the import library. The definition service gives the
 * expected headers in order and builds a ProductView from a data row by column position. The
 * validator checks the quantity. The business handler keeps only the records whose IsValid()
 * holds, stores them in memory under new Guid ids, and returns those ids in input order.
 */
using System.Data;
using FluentValidation;

namespace Norrador.Core.DataImport.Example;

/// <summary>
/// One product row of the template: Артикул (required), Название, Количество.
/// </summary>
public class ProductView : BaseDataImportView
{
    public ProductView(int rowNumber) : base(rowNumber)
    {
    }

    public string Code { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public int? Quantity { get; init; }
}

public class ProductViewDefinitionService : IViewDefinitionService<ProductView>
{
    public List<CellDefinition> GetOrderedColumnHeaders() => new()
    {
        new CellDefinition("Артикул", true),
        new CellDefinition("Название", false),
        new CellDefinition("Количество", false),
    };

    /// <summary>
    /// Cells are read by index 0, 1 and 2, in the order of GetOrderedColumnHeaders, so reordering
    /// one needs the other changed. A Quantity cell of "3" gives 3, while "3.5", "abc" or an empty
    /// (DBNull) cell fail int.TryParse and give null.
    /// </summary>
    public ProductView FillRecord(DataRow dataRow, int rowNumber) => new(rowNumber)
    {
        Code = dataRow[0].ToString() ?? string.Empty,
        Name = dataRow[1].ToString() ?? string.Empty,
        Quantity = int.TryParse(dataRow[2].ToString(), out var quantity) ? quantity : null,
    };
}

public class ProductValidator : AbstractValidator<ProductView>
{
    public ProductValidator()
    {
        // Must(x => x > 0) on an int? also fails for null, because a lifted comparison with null
        // is false. So an empty or unparsable quantity gets the same message as 0 or -1.
        RuleFor(x => x.Quantity).Must(x => x > 0).WithMessage("Количество должно быть целым числом больше нуля");
    }
}

/// <summary>
/// Keeps the valid rows in memory and returns their new ids.
/// </summary>
public class ProductBusinessHandleService : IBusinessHandleService<ProductView, Guid>
{
    public Dictionary<Guid, ProductView> Products { get; } = new();

    public Task<IReadOnlyCollection<Guid>> HandleDataAsync(List<ProductView> records, CancellationToken token)
    {
        var ids = new List<Guid>();
        // Records that fail IsValid() get no id, so the returned count covers only the stored
        // rows.
        foreach (var record in records.Where(x => x.IsValid()))
        {
            var id = Guid.NewGuid();
            Products[id] = record;
            ids.Add(id);
        }

        return Task.FromResult<IReadOnlyCollection<Guid>>(ids);
    }
}
