using JalreTro.Application.Common.Contracts.Infrastructure.Storage;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Local storage is the one storage service there is, so every storage type is served by it.
/// </summary>
public class StorageProvider(IFileStorageService localFileStorageService) : IStorageProvider
{
    public Task<IFileStorageService> InvokeStorageService() => Task.FromResult(localFileStorageService);
}
