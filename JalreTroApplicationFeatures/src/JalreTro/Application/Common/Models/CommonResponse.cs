/*
 * A plain outcome: an ID, a message and whether it succeeded.
 */
namespace JalreTro.Application.Common.Models;

public class CommonResponse
{
    public string Id { get; set; }

    public string Message { get; set; }

    public bool IsSuccess { get; set; }
}
