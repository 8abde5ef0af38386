/*
 * Command-line example of the pipeline. It builds a container that uses a local file storage under
 * the temp folder and registers the library for ProductView, then resolves the import pipeline
 * from a scope. Given just a file, it imports that file as an uploaded form file. With --signed,
 * it uploads the file to the "import" share, adds one signature, and imports it by id. Either path
 * sends error files to the "errors" share. A ValidationException is printed as its list of
 * failures.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norrador.Core.DataImport;
using Norrador.Core.DataImport.Example;
using Norrador.Core.FileStorage.Version1;

// Usage: FILE imports an uploaded .xlsx or .csv; --signed FILE stores FILE, signs it and imports it
// from the storage.
var signed = args[0] == "--signed";
// args[^1] is the last argument, so it is FILE in both "--signed FILE" and "FILE".
var path = args[^1];

// The random Guid becomes the CreateUserId of every file this storage stores.
var storage = new LocalFileStorageClientV1(Path.Combine(Path.GetTempPath(), "norrador-data-import-example"), Guid.NewGuid());
var services = new ServiceCollection()
    .AddSingleton<IFileStorageClientV1>(storage)
    .AddNorradorDataImport<ProductView, Guid, ProductViewDefinitionService, ProductBusinessHandleService, ProductValidator,
        ProductPostImportHandler>(new ConfigurationBuilder().Build());
using var scope = services.BuildServiceProvider().CreateScope();
var pipeline = scope.ServiceProvider.GetRequiredService<IDataImportPipeline<ProductView, Guid>>();

try
{
    int count;
    if (signed)
    {
        var file = await storage.UploadAsync("import", null, Path.GetFileName(path),
            new FileContentV1(await File.ReadAllBytesAsync(path)), CancellationToken.None);
        // ImportSignedAsync rejects a file that has no signature (ImportTests expects a message
        // ending "не содержит подписей!"), so one is added before importing.
        storage.AddSignature(file.FileId);
        count = await pipeline.ImportSignedAsync(file.FileId, "import", "errors", CancellationToken.None);
    }
    else
    {
        await using var stream = File.OpenRead(path);
        // The FormFile reads from the open stream, and the stream's length becomes the file's
        // Length, which must be above zero to pass FormFileValidator.
        var formFile = new FormFile(stream, 0, stream.Length, "file", Path.GetFileName(path));
        count = await pipeline.ImportAsync(formFile, "errors", CancellationToken.None);
    }

    Console.WriteLine($"Загружено записей: {count}");
}
catch (ValidationException exception)
{
    // A ValidationException built from a message alone has an empty Errors list, so its message is
    // printed instead of the heading. Any other exception, such as the InvalidOperationException
    // for an unsupported extension, is not caught here.
    Console.WriteLine(exception.Errors.Any() ? "Ошибки импорта:" : exception.Message);
    foreach (var failure in exception.Errors)
    {
        Console.WriteLine($"{failure.PropertyName}: {failure.ErrorMessage}");
    }
}
