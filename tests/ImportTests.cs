/*
 * Runs the example product import end to end through ImportHost, with a fresh host and storage
 * folder per test. It covers resolving the pipeline, imports of .xlsx and .csv files with and
 * without faulty rows, rejection of bad uploads, and the signed import from storage. Outcomes are
 * read from the failures of the thrown ValidationException, keyed by property name. A
 * partDataIncorrect or allDataIncorrect message gives the counts. errorFileLink gives the path of
 * the stored error file, which the tests then open and read. Rows written by the Workbook helper
 * are numbered from 1 with the header, so sheet row 2 is the first data row.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Norrador.Core.DataImport.Example;
using Norrador.Core.DataImport.Validation.Abstractions;

namespace Norrador.Core.DataImport.Tests;

public class ImportTests
{
    private static readonly object?[] Header = { "Артикул", "Название", "Количество" };

    /// <summary>
    /// Returns the message of the one failure with that property name. Single throws if there is
    /// none or more than one, so each use also checks that the key appears exactly once.
    /// </summary>
    private static string Failure(ValidationException exception, string name) =>
        exception.Errors.Single(x => x.PropertyName == name).ErrorMessage;

    [Fact]
    public void Register_ResolvesPipelineAndATransientRowValidator()
    {
        using var host = new ImportHost();

        Assert.NotNull(host.Pipeline);
        // Resolving twice from the same scope gives two instances, so the row validator is
        // transient. Each resolution starts without the Errors that an earlier ValidateAsync call
        // left behind.
        Assert.NotSame(host.Services.GetRequiredService<IDataRowValidator>(), host.Services.GetRequiredService<IDataRowValidator>());
    }

    [Fact]
    public async Task ImportAsync_Xlsx_HandsFilledRowsToTheBusinessHandler()
    {
        using var host = new ImportHost();
        var workbook = Workbook.Create("Данные", Header, new object?[] { "A-1", "Стол", 3 }, new object?[] { "A-2", "Стул", 10 });

        Assert.Equal(2, await host.ImportAsync(workbook, "products.xlsx"));
        // RowNumber counts data rows from 1 after the header. Quantity ?? 0 only flattens the
        // nullable for the tuple comparison.
        Assert.Equal(new[] { ("A-1", "Стол", 3, 1), ("A-2", "Стул", 10, 2) },
            host.Products.Products.Values.Select(x => (x.Code, x.Name, x.Quantity ?? 0, x.RowNumber)));
    }

    [Fact]
    public async Task ImportAsync_XlsxWithFaultyRows_StoresWorkbookWithEachRowsMessagesOnThatRow()
    {
        using var host = new ImportHost();
        // A null writes no cell, so A-1's Артикул and A-3's Количество are read as empty. The
        // first row fails the required check and the quantity rule, since 0 is not above zero. The
        // third row fails only the quantity rule, since an empty cell parses to null.
        var workbook = Workbook.Create("Данные", Header,
            new object?[] { null, "Стол", 0 }, new object?[] { "A-2", "Стул", 10 }, new object?[] { "A-3", "Шкаф", null });

        var exception = await Assert.ThrowsAsync<ValidationException>(() => host.ImportAsync(workbook, "products.xlsx"));

        // One good row out of three gives the partDataIncorrect key with both counts.
        Assert.Equal("Успешно загружено 1 из 3 записей", Failure(exception, "partDataIncorrect"));
        // The link is a file path on this machine, because LocalFileStorageClientV1 uses the
        // stored file's full path as its link.
        using var errors = SpreadsheetDocument.Open(Failure(exception, "errorFileLink"), false);
        var rows = errors.WorkbookPart!.WorksheetParts.Single().Worksheet.Descendants<Row>()
            .ToDictionary(x => x.RowIndex!.Value, x => (x.Elements<Cell>().Last().CellReference?.Value, x.Elements<Cell>().Last().InnerText));
        Assert.Equal(new Dictionary<uint, (string?, string)>
        {
            [1] = (null, "Список ошибок"),
            [2] = ("D2", "Не заполнены обязательные поля: 'Артикул'" + Environment.NewLine + "Количество должно быть целым числом больше нуля"),
            [3] = ("D3", ""),
            [4] = ("D4", "Количество должно быть целым числом больше нуля"),
        }, rows);
    }

    [Fact]
    public async Task ImportAsync_Csv_ReturnsCount()
    {
        using var host = new ImportHost();

        Assert.Equal(2, await host.ImportAsync(ImportHost.Csv("A-1;Стол;3", "A-2;Стул;10"), "products.csv"));
    }

    [Fact]
    public async Task ImportAsync_CsvWithFaultyRows_StoresErrorsCsvAndReportsCount()
    {
        using var host = new ImportHost();

        // The empty first field fails the required Артикул check. -1 parses as an int and fails
        // only the "greater than zero" rule.
        var exception = await Assert.ThrowsAsync<ValidationException>(() =>
            host.ImportAsync(ImportHost.Csv(";Стол;3", "A-2;Стул;10", "A-3;Шкаф;-1"), "products.csv"));

        Assert.Equal("Успешно загружено 1 из 3 записей", Failure(exception, "partDataIncorrect"));
        var link = Failure(exception, "errorFileLink");
        // A CSV upload gives a CSV error file named errors.csv. Its messages form a fourth,
        // semicolon-separated column, and the valid row ends in an empty field.
        Assert.Equal("errors.csv", Path.GetFileName(link));
        Assert.Equal(new[]
        {
            ImportHost.Header + ";Список ошибок",
            ";Стол;3;Не заполнены обязательные поля: 'Артикул'",
            "A-2;Стул;10;",
            "A-3;Шкаф;-1;Количество должно быть целым числом больше нуля",
        }, File.ReadAllLines(link));
    }

    [Fact]
    public async Task ImportAsync_RejectsEmptyUploadsMissingSheetsWrongHeadersAndOtherExtensions()
    {
        using var host = new ImportHost();

        // An empty upload fails only the Length rule, so the exception holds exactly one failure.
        var empty = await Assert.ThrowsAsync<ValidationException>(() => host.ImportAsync(Array.Empty<byte>(), "products.csv"));
        Assert.Equal("Length", empty.Errors.Single().PropertyName);

        // A workbook without a sheet named Данные gives requiredSheetNotFound, plus
        // allDataIncorrect, because no row was loaded.
        var noSheet = await Assert.ThrowsAsync<ValidationException>(() =>
            host.ImportAsync(Workbook.Create("Лист1", Header, new object?[] { "A-1", "Стол", 3 }), "products.xlsx"));
        Assert.Equal("Обязательный лист 'Данные' не найден в документе", Failure(noSheet, "requiredSheetNotFound"));
        Assert.Equal("Проверьте корректность данных в файле", Failure(noSheet, "allDataIncorrect"));

        var wrongHeader = await Assert.ThrowsAsync<ValidationException>(() =>
            host.ImportAsync(Workbook.Create("Данные", new object?[] { "Артикул", "Наименование", "Количество" }), "products.xlsx"));
        Assert.Equal("Файл не соответствует шаблону", Failure(wrongHeader, "headers"));

        // A .txt upload gives an InvalidOperationException rather than a ValidationException.
        // Program, which catches only the latter, would not handle it.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.ImportAsync(ImportHost.Csv("A-1;Стол;3"), "products.txt"));
        // None of the rejected files reached the business handler.
        Assert.Empty(host.Products.Products);
    }

    [Fact]
    public async Task ImportSignedAsync_ImportsTheStoredFileAndHandsTheNewestSignatureOn()
    {
        using var host = new ImportHost();
        var file = await host.Storage.UploadAsync("import", null, "products.csv",
            new(ImportHost.Csv("A-1;Стол;3", "A-2;Стул;10")), CancellationToken.None);
        // Two signatures are added so the test can tell that the newest one, not the first, is
        // passed on.
        host.Storage.AddSignature(file.FileId);
        var newest = host.Storage.AddSignature(file.FileId);

        Assert.Equal(2, await host.Pipeline.ImportSignedAsync(file.FileId, "import", "errors", CancellationToken.None));

        var handler = (ProductPostImportHandler)host.Services.GetRequiredService<IPostImportHandler<ProductView, Guid>>();
        // SignedUserId is expected to equal the host's UserId, which the storage wrote as the
        // file's CreateUserId.
        Assert.Equal((host.UserId, newest.Id, file.FileId),
            (handler.ImportFileModel!.SignedUserId, handler.ImportFileModel.StorageSignatureFileId, handler.ImportFileModel.StorageFileId));
        // The post-import handler is expected to get exactly the ids that the business handler
        // returned, which are the keys of its Products.
        Assert.Equal(host.Products.Products.Keys, handler.RecordIds);
    }

    [Fact]
    public async Task ImportSignedAsync_RejectsUnknownAndUnsignedFilesAndStoresErrorsInTheErrorShare()
    {
        using var host = new ImportHost();
        var unsigned = await host.Storage.UploadAsync("import", null, "products.csv",
            new(ImportHost.Csv("A-1;Стол;3")), CancellationToken.None);
        var faulty = await host.Storage.UploadAsync("import", null, "products.csv",
            new(ImportHost.Csv("A-1;Стол;0")), CancellationToken.None);
        host.Storage.AddSignature(faulty.FileId);

        // A random id that no upload returned still gives a ValidationException.
        await Assert.ThrowsAsync<ValidationException>(() =>
            host.Pipeline.ImportSignedAsync(Guid.NewGuid(), "import", "errors", CancellationToken.None));
        var notSigned = await Assert.ThrowsAsync<ValidationException>(() =>
            host.Pipeline.ImportSignedAsync(unsigned.FileId, "import", "errors", CancellationToken.None));
        Assert.EndsWith("не содержит подписей!", notSigned.Message);

        var failed = await Assert.ThrowsAsync<ValidationException>(() =>
            host.Pipeline.ImportSignedAsync(faulty.FileId, "import", "errors", CancellationToken.None));
        // The only row fails, so nothing is loaded. The key is then allDataIncorrect, not
        // partDataIncorrect.
        Assert.Equal("Проверьте корректность данных в файле", Failure(failed, "allDataIncorrect"));
        // The error file is stored under the "errors" share folder of the host's storage, not
        // under the "import" share it came from.
        Assert.StartsWith(Path.Combine(host.StorageFolder, "errors"), Failure(failed, "errorFileLink"));
    }
}
