/*
 * Declares an empty interface and a class implementing it, with no members.
 */
namespace JalreTro.WebAPI.Services.HubServices;

public interface ISignalRContextInfoProvider
{
}

public class SignalRContextInfoProvider : ISignalRContextInfoProvider
{
}
