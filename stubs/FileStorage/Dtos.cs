// Stand-in for the DTOs of the file-storage client package, which no registry serves here.
namespace Norrador.Core.FileStorage.Version1;

public class FileDefinitionV1Dto
{
    public Guid FileId { get; set; }

    public string FileName { get; set; } = string.Empty;

    public string Link { get; set; } = string.Empty;

    public string CreateUserId { get; set; } = string.Empty;

    public List<FileSignatureV1Dto> Signatures { get; set; } = new();
}

public class FileSignatureV1Dto
{
    public Guid Id { get; set; }

    public DateTime CreateDate { get; set; }
}

public class UploadNewFileParameters
{
    public string FileName { get; set; } = string.Empty;

    public string ShareName { get; set; } = string.Empty;

    public Stream FileData { get; set; } = Stream.Null;

    public bool UseOptionsUser { get; set; }
}

public class DownloadParameters
{
    public Guid FileId { get; set; }

    public string ShareName { get; set; } = string.Empty;

    public bool UseOptionsUser { get; set; }
}

public class GetInfoRequest
{
    public ListFilterDto Filter { get; set; } = new();

    public int Skip { get; set; }

    public int Take { get; set; }

    public bool UseOptionsUser { get; set; }

    public string ShareName { get; set; } = string.Empty;
}

public class ListFilterDto
{
    public Guid[] FileIds { get; set; } = Array.Empty<Guid>();
}

public class GetInfoResponse
{
    public List<FileDefinitionV1Dto> Items { get; set; } = new();
}

public class FileContentV1
{
    public FileContentV1(byte[] content)
    {
        Content = content;
    }

    public byte[] Content { get; }
}
