/*
 * Supplies a view's ordered column definitions and its row mapping; the header row count and sheet
 * name have defaults.
 */
using System.Collections.Generic;
using System.Data;

namespace Norrador.Core.DataImport;

public interface IViewDefinitionService<out TView> where TView : BaseDataImportView
{
    int HeaderRowCount => 1;

    string DataSheetName => "Данные";

    List<CellDefinition> GetOrderedColumnHeaders();

    TView FillRecord(DataRow dataRow, int rowNumber);
}
