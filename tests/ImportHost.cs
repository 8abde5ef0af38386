/*
 * Registers the library the way a caller would, for the tests, over the example's product types
 * and a LocalFileStorageClientV1. Each host gets its own storage folder under the temp path, named
 * by a new Guid, and its own user id. The pipeline, the business handler and the services are all
 * resolved from one scope created in the constructor. ImportAsync wraps raw bytes as an uploaded
 * form file and sends error files to the "errors" share. Dispose releases the scope and the
 * provider, then removes the storage folder.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norrador.Core.DataImport.Example;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport.Tests;

/// <summary>
/// The library registered as a caller registers it, over the example's view types and a storage
/// folder of its own.
/// </summary>
public sealed class ImportHost : IDisposable
{
    public const string Header = "Артикул;Название;Количество";

    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public ImportHost()
    {
        StorageFolder = Path.Combine(Path.GetTempPath(), "norrador-data-import-tests", Guid.NewGuid().ToString());
        // UserId's initializer runs before the constructor body, so the storage records the same
        // id that the signed-import test later compares with SignedUserId.
        Storage = new LocalFileStorageClientV1(StorageFolder, UserId);
        _provider = new ServiceCollection()
            .AddSingleton<IFileStorageClientV1>(Storage)
            .AddNorradorDataImport<ProductView, Guid, ProductViewDefinitionService, ProductBusinessHandleService,
                ProductValidator, ProductPostImportHandler>(new ConfigurationBuilder().Build())
            .BuildServiceProvider();
        _scope = _provider.CreateScope();
    }

    public Guid UserId { get; } = Guid.NewGuid();

    public string StorageFolder { get; }

    public LocalFileStorageClientV1 Storage { get; }

    public IServiceProvider Services => _scope.ServiceProvider;

    public IDataImportPipeline<ProductView, Guid> Pipeline => Services.GetRequiredService<IDataImportPipeline<ProductView, Guid>>();

    /// <summary>
    /// The cast throws InvalidCastException unless the registered handler is the example's
    /// ProductBusinessHandleService, which AddNorradorDataImport is given above.
    /// </summary>
    public ProductBusinessHandleService Products => (ProductBusinessHandleService)Services.GetRequiredService<IBusinessHandleService<ProductView, Guid>>();

    /// <summary>
    /// Joins lines with "\n" and adds no trailing newline. For example, Csv("A-1;Стол;3") gives the
    /// header, one line feed and that row.
    /// </summary>
    public static byte[] Csv(params string[] lines) => Encoding.UTF8.GetBytes(string.Join("\n", lines.Prepend(Header)));

    public Task<int> ImportAsync(byte[] content, string fileName)
    {
        var formFile = new FormFile(new MemoryStream(content), 0, content.Length, "file", fileName);
        return Pipeline.ImportAsync(formFile, "errors", CancellationToken.None);
    }

    public void Dispose()
    {
        _scope.Dispose();
        _provider.Dispose();
        // The storage creates folders only when it uploads a file, so a host that stored nothing
        // has no folder to delete.
        if (Directory.Exists(StorageFolder))
        {
            Directory.Delete(StorageFolder, true);
        }
    }
}
