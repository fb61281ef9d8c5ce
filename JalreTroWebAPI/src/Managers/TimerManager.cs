/*
 * Runs an action on a thread-pool timer, first after one second and then every two. It disposes
 * the timer once more than 120 seconds have passed since PrepareTimer.
 */
namespace JalreTro.WebAPI.Managers;

public class TimerManager
{
    private Timer _timer;
    private AutoResetEvent _autoResetEvent;
    private Action _action;
    public DateTime TimerStarted { get; set; }
    public bool IsTimerStarted { get; set; }


    public void PrepareTimer(Action action)
    {
        _action = action;
        _autoResetEvent = new AutoResetEvent(false);
        _timer = new Timer(Execute, _autoResetEvent, 1000, 2000);
        TimerStarted = DateTime.Now;
        IsTimerStarted = true;
    }

    public void Execute(object stateInfo)
    {
        _action();

        // The check comes after the action, so a tick at 121 s still runs before the timer is
        // disposed.
        if ((DateTime.Now - TimerStarted).TotalSeconds <= 120) return;
        IsTimerStarted = false;
        _timer.Dispose();
    }
}
