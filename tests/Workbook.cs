/*
 * Builds an .xlsx file in memory with the Open XML SDK for the import tests. The workbook has one
 * worksheet with the given name. Each inner array becomes a row numbered from 1, and its items
 * fill columns from A onward. Strings are written as inline strings and other values as numbers,
 * while a null leaves its cell out. The document is disposed before the stream is copied out, so
 * the returned bytes hold the complete package.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Norrador.Core.DataImport.Tests;

/// <summary>
/// Writes a one-sheet workbook: text as inline strings, numbers as numbers, null as no cell.
/// </summary>
public static class Workbook
{
    public static byte[] Create(string sheetName, params object?[][] rows)
    {
        using var stream = new MemoryStream();
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            var sheetData = new SheetData();
            worksheetPart.Worksheet = new Worksheet(sheetData);
            for (var r = 0; r < rows.Length; r++)
            {
                // RowIndex is 1-based, so the first array (the header in ImportTests) is row 1.
                var row = sheetData.AppendChild(new Row { RowIndex = (uint)r + 1 });
                for (var c = 0; c < rows[r].Length; c++)
                {
                    // 'A' + c gives single letters, which fit up to 26 columns; the tests use
                    // three.
                    var reference = $"{(char)('A' + c)}{r + 1}";
                    // A null skips its cell, but c still advances, so later cells keep their
                    // column. For example, { null, "Стол", 0 } as the second array gives only B2
                    // and C2.
                    if (rows[r][c] is null)
                    {
                        continue;
                    }

                    row.Append(rows[r][c] switch
                    {
                        string text => new Cell
                        {
                            CellReference = reference, DataType = CellValues.InlineString,
                            InlineString = new InlineString(new Text(text))
                        },
                        var number => new Cell { CellReference = reference, CellValue = new CellValue(Convert.ToDouble(number)) },
                    });
                }
            }

            // The sheet entry links the workbook to the worksheet part by relationship id. Its
            // name is what the missing-sheet test varies.
            workbookPart.Workbook.AppendChild(new Sheets()).Append(new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = sheetName
            });
        }

        // By now the using block has disposed the document, which writes the package into the
        // stream. ToArray still works on the disposed MemoryStream.
        return stream.ToArray();
    }
}
