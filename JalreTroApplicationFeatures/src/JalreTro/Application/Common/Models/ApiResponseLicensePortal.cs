/*
 * A generic wrapper whose one member is a Payload of type T.
 */
namespace JalreTro.Application.Common.Models;

public class ApiResponseLicensePortal<T>
{
    public T Payload { get; set; }
}
