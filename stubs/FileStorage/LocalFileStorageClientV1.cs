// Stand-in for the file-storage server, which can't be had here: keeps uploaded files in a folder
// on this machine, one subfolder per share, and their definitions in memory.
namespace Norrador.Core.FileStorage.Version1;

public class LocalFileStorageClientV1 : IFileStorageClientV1
{
    private readonly Dictionary<Guid, (string ShareName, FileDefinitionV1Dto Definition)> _files = new();
    private readonly Guid _optionsUserId;
    private readonly string _rootFolder;

    public LocalFileStorageClientV1(string rootFolder, Guid optionsUserId)
    {
        _rootFolder = rootFolder;
        _optionsUserId = optionsUserId;
    }

    public async Task<FileDefinitionV1Dto> UploadNewFileAsync(UploadNewFileParameters parameters, CancellationToken token)
    {
        using var content = new MemoryStream();
        await parameters.FileData.CopyToAsync(content, token);
        return await UploadAsync(parameters.ShareName, null, parameters.FileName, new FileContentV1(content.ToArray()), token);
    }

    public async Task<FileDefinitionV1Dto> UploadAsync(string shareName, string? directoryName, string fileName,
        FileContentV1 content, CancellationToken token)
    {
        var fileId = Guid.NewGuid();
        // Each file gets a folder of its own, so files of the same name stay apart.
        var folder = Path.Combine(_rootFolder, shareName, directoryName ?? string.Empty, fileId.ToString());
        Directory.CreateDirectory(folder);
        var path = Path.GetFullPath(Path.Combine(folder, Path.GetFileName(fileName)));
        await File.WriteAllBytesAsync(path, content.Content, token);

        var definition = new FileDefinitionV1Dto
        {
            FileId = fileId,
            FileName = fileName,
            Link = path,
            CreateUserId = _optionsUserId.ToString()
        };
        _files[fileId] = (shareName, definition);
        return definition;
    }

    public Task<Stream> DownloadAsync(DownloadParameters parameters, CancellationToken token)
    {
        var definition = Find(parameters.ShareName, parameters.FileId)
                         ?? throw new FileNotFoundException($"File {parameters.FileId} is not in share {parameters.ShareName}");
        return Task.FromResult<Stream>(File.OpenRead(definition.Link));
    }

    public Task<GetInfoResponse> GetInfoAsync(GetInfoRequest request, CancellationToken token)
    {
        var items = request.Filter.FileIds
            .Select(id => Find(request.ShareName, id))
            .OfType<FileDefinitionV1Dto>()
            .Skip(request.Skip)
            .Take(request.Take)
            .ToList();
        return Task.FromResult(new GetInfoResponse { Items = items });
    }

    /// <summary>
    /// Records a signature on a stored file, as the storage does when a user signs it.
    /// </summary>
    public FileSignatureV1Dto AddSignature(Guid fileId)
    {
        var signature = new FileSignatureV1Dto { Id = Guid.NewGuid(), CreateDate = DateTime.Now };
        _files[fileId].Definition.Signatures.Add(signature);
        return signature;
    }

    private FileDefinitionV1Dto? Find(string shareName, Guid fileId)
    {
        return _files.TryGetValue(fileId, out var file) && file.ShareName == shareName ? file.Definition : null;
    }
}
