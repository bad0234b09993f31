namespace BELMEZA.TOS.Web.Shared.Services.Timer;

/// <summary>
/// Raises OnElapsed once, when the time set with SetTimer has passed.
/// </summary>
public class TimerService : IDisposable
{
    private System.Timers.Timer? _timer;

    public event Action? OnElapsed;

    public void SetTimer(double milliseconds)
    {
        _timer?.Dispose();
        _timer = new System.Timers.Timer(milliseconds) { AutoReset = false };
        _timer.Elapsed += (_, _) => OnElapsed?.Invoke();
        _timer.Start();
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
