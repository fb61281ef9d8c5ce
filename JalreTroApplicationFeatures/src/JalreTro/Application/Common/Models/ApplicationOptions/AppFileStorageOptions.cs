/*
 * MapToEntity returns a new FileStorageSettings with the int StorageType copied unchanged.
 */
using JalreTro.Domain.Entities.Settings;

namespace JalreTro.Application.Common.Models.ApplicationOptions;

public class AppFileStorageOptions
{
    public int StorageType { get; set; }

    public FileStorageSettings MapToEntity()
    {
        return new FileStorageSettings
        {
            StorageType = StorageType
        };
    }
}
