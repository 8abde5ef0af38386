/*
 * Checks that CreateCsv joins the header and the rows with semicolons and ends every line with a
 * newline, which leaves an empty last item after the split. It also checks that CreateEmptyCsv is
 * exactly one newline long.
 */
using System.Text;

namespace Norrador.Core.DataImport.Tests;

public class CsvHelperTests
{
    [Fact]
    public void CreateCsv_WritesHeaderAndRowsSeparatedBySemicolons()
    {
        var stream = CsvHelper.CreateCsv(new[] { "Код", "Название" }, new[] { new[] { "1", "Стол" }, new[] { "2", "Стул" } });
        var empty = CsvHelper.CreateEmptyCsv();

        stream.Seek(0, SeekOrigin.Begin);
        var lines = new StreamReader(stream, Encoding.UTF8).ReadToEnd().Split(Environment.NewLine);
        Assert.Equal(new[] { "Код;Название", "1;Стол", "2;Стул", "" }, lines);
        Assert.Equal(Environment.NewLine.Length, empty.Length);
    }
}
