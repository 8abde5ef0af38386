/*
 * Builds semicolon-delimited CSV text from optional headers and rows and writes it into a new
 * in-memory stream; null arguments become empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Csv;

namespace Norrador.Core.DataImport;

public static class CsvHelper
{
    private const char Delimiter = ';';

    public static Stream CreateCsv(
        IEnumerable<string>? headers = null,
        IEnumerable<string[]>? rowsData = null
    )
    {
        Stream stream = new MemoryStream();
        var streamWriter = new StreamWriter(stream);
        var records = rowsData?.ToArray() ?? ArraySegment<string[]>.Empty;
        var csvText = CsvWriter.WriteToText(headers?.ToArray() ?? Array.Empty<string>(), records, Delimiter);
        streamWriter.WriteLine(csvText);
        // The writer is flushed rather than disposed, since disposing it would close the stream.
        // The position stays at the end, so callers must seek back before reading.
        streamWriter.Flush();
        return stream;
    }

    public static Stream CreateEmptyCsv()
    {
        return CreateCsv(Array.Empty<string>(), Array.Empty<string[]>());
    }
}
