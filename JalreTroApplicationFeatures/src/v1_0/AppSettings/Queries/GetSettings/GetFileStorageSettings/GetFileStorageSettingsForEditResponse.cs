/*
 * Copies the file-storage settings entity into an edit model holding its Id and StorageType.
 * MapFromEntity fills it by reading both values straight from the entity, with no conversion or
 * check.
 */
using JalreTro.Domain.Entities.Settings;

namespace JalreTro.Application.Features.v1_0.AppSettings.Queries.GetSettings.GetFileStorageSettings
{
    public class GetFileStorageSettingsForEditResponse
    {
        public Guid Id { get; set; }

        public int StorageType { get; set; }

        public static GetFileStorageSettingsForEditResponse MapFromEntity(FileStorageSettings fileStorageSettings)
        {
            return new GetFileStorageSettingsForEditResponse
            {
                Id = fileStorageSettings.Id,
                StorageType = fileStorageSettings.StorageType
            };
        }
    }
}
