/*
 * Optional concurrency token; the context maps its column as nullable.
 */
namespace JalreTro.Domain.Common.Contracts
{
    public interface IConcurrencyStamp
    {
        string? ConcurrencyStamp { get; set; }
    }
}
