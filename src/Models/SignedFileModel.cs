/*
 * Wraps a stored file definition that must carry at least one signature. The model keeps the
 * newest signature's id and parses the file creator's user id as a Guid.
 */
using Norrador.Core.Extensions.EnumerableExtensions;
using Norrador.Core.FileStorage.Version1;
using Norrador.Core.Hosting.Extensions;

namespace Norrador.Core.DataImport.Models
{
    public sealed class SignedFileModel
    {
        private SignedFileModel(FileDefinitionV1Dto fileDefinition)
        {
            // Null or empty signatures fail here with a validation exception, so the MaxBy result
            // below is never null.
            if (fileDefinition.Signatures.IsNullOrEmpty())
            {
                throw $"Файл в ФХ по идентификатору [{fileDefinition.FileId}] не содержит подписей!"
                    .CreateValidationException();
            }

            var signature = fileDefinition.Signatures.MaxBy(s => s.CreateDate);

            StorageSignatureFileId = signature!.Id;
            FileDefinition = fileDefinition;

            // Guid.Parse throws when CreateUserId is null or not in a Guid format.
            SignedUserId = Guid.Parse(FileDefinition.CreateUserId);
        }

        public static SignedFileModel CreateFromFileDefinition(
            FileDefinitionV1Dto fileDefinition)
        {
            return new SignedFileModel(
                fileDefinition);
        }

        public FileDefinitionV1Dto FileDefinition { get; }

        public Guid SignedUserId { get; }

        public Guid StorageFileId => FileDefinition.FileId;

        public Guid StorageSignatureFileId { get; }
    }
}
