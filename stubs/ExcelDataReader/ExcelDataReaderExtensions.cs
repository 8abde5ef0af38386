// Stand-in for the ExcelDataReader.DataSet package, which no registry serves here: AsDataSet only.
using System.Data;

namespace ExcelDataReader;

public static class ExcelDataReaderExtensions
{
    /// <summary>
    /// Reads every sheet into a table named after it, one column per field, empty cells as DBNull.
    /// An unnamed sheet (a CSV's) is named by the DataSet: Table1.
    /// </summary>
    public static DataSet AsDataSet(this IExcelDataReader reader)
    {
        var dataSet = new DataSet();
        do
        {
            var table = new DataTable(reader.Name ?? string.Empty);
            while (reader.Read())
            {
                while (table.Columns.Count < reader.FieldCount)
                {
                    table.Columns.Add(null, typeof(object));
                }

                var values = new object[table.Columns.Count];
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = i < reader.FieldCount ? reader.GetValue(i) ?? DBNull.Value : DBNull.Value;
                }

                table.Rows.Add(values);
            }

            dataSet.Tables.Add(table);
        } while (reader.NextResult());

        return dataSet;
    }
}
