/*
 * Contract that asynchronously supplies the IFileStorageService instance callers should use.
 */
namespace JalreTro.Application.Common.Contracts.Infrastructure.Storage;

public interface IStorageProvider
{
    Task<IFileStorageService> InvokeStorageService();
}
