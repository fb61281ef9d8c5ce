/*
 * Data shape for one failed field: its name and the reason.
 */
namespace JalreTro.WebAPI.Models;

public class ValidationError
{
    public string Name { get; set; }

    public string Reason { get; set; }
}
