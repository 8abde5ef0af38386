// Stand-in for the client package of the file-storage server, which no registry serves here:
// the members that the library calls.
namespace Norrador.Core.FileStorage.Version1;

public interface IFileStorageClientV1
{
    Task<FileDefinitionV1Dto> UploadNewFileAsync(UploadNewFileParameters parameters, CancellationToken token);

    Task<FileDefinitionV1Dto> UploadAsync(string shareName, string? directoryName, string fileName,
        FileContentV1 content, CancellationToken token);

    Task<Stream> DownloadAsync(DownloadParameters parameters, CancellationToken token);

    Task<GetInfoResponse> GetInfoAsync(GetInfoRequest request, CancellationToken token);
}
