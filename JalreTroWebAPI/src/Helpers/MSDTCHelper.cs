/*
 * Checks the Windows MSDTC service through ServiceController and starts it when it is not running,
 * waiting up to ten seconds for the Running state.
 */
using System.ServiceProcess;
using Microsoft.Extensions.Logging;

namespace JalreTro.WebAPI.Helpers;

public class MSDTCHelper
{
    private readonly ILogger logger;

    public static void EnsureMsdtcIsRunningAndAuto(ILogger logger)
    {
        // Default service name is MSDTC
        const string serviceName = "MSDTC";

        // Any failure, such as a missing service, denied access or the wait timing out, is logged
        // and swallowed, so the caller continues.
        try
        {
            var sc = new ServiceController(serviceName);

            // Ensure as Running state
            if (sc.Status != ServiceControllerStatus.Running)
            {
                logger.LogInformation("MSDTC is not running. Starting...");
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                logger.LogInformation("MSDTC is running...");
            }
        }
        catch (Exception ex)
        {
            logger.LogError("[WARNING] Unable to validate MSDTC: " + ex.Message);
        }
    }
}
