// Stand-in for the Csv package, which no registry serves here: WriteToText only.
namespace Csv;

public static class CsvWriter
{
    /// <summary>
    /// The header line, then one line per row, fields joined by the separator; a field holding the
    /// separator, a quote or a line break is quoted, with its quotes doubled.
    /// </summary>
    public static string WriteToText(string[] headers, IEnumerable<string[]> lines, char separator)
    {
        return string.Join(Environment.NewLine,
            lines.Prepend(headers).Select(fields => string.Join(separator, fields.Select(field =>
                field.IndexOfAny(new[] { separator, '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\""))));
    }
}
