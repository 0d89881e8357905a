/*
 * Simulates a live notification feed. OnInitializedAsync waits through a one-second fake connect,
 * then starts a timer. On each tick the timer, via InvokeAsync, adds a random notification about
 * 30% of the time, raises OnNotification and re-renders. Notifications pile up in the
 * notifications list until RemoveNotification drops them by Id. DisposeAsync sets the disposed
 * flag and disposes the timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MelnoLia.Controls.Components;

public partial class RealTimeNotification : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Parameter]
    public string? ContainerClass { get; set; }

    [Parameter]
    public int MaxNotifications { get; set; } = 5;

    /// <summary>
    /// Sets both the delay before the first tick and the gap between ticks, in milliseconds, and is
    /// read once when polling starts.
    /// </summary>
    [Parameter]
    public int PollingInterval { get; set; } = 3000; // Poll every 3 seconds

    [Parameter]
    public EventCallback<NotificationEvent> OnNotification { get; set; }

    private List<NotificationEvent> notifications = new();
    private Timer? pollingTimer;
    private Random random = new();
    private bool IsConnected { get; set; } = false;
    private bool disposed;

    protected override async Task OnInitializedAsync()
    {
        // Simulate connection
        await SimulateConnection();
        // Polling starts only after the simulated one-second connect delay has finished, and not
        // at all if the component was removed during that delay.
        if (!disposed) StartPolling();
    }

    private async Task SimulateConnection()
    {
        await Task.Delay(1000);
        IsConnected = true;
        StateHasChanged();
    }

    private void StartPolling()
    {
        // The timer callback runs off the renderer's context, so InvokeAsync moves the list change
        // and StateHasChanged onto the component's dispatcher.
        pollingTimer = new Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                // Simulate random notifications
                if (random.Next(0, 100) < 30) // 30% chance of notification
                {
                    var notification = GenerateRandomNotification();
                    notifications.Add(notification);

                    if (OnNotification.HasDelegate)
                    {
                        await OnNotification.InvokeAsync(notification);
                    }

                    StateHasChanged();
                }
            });
        }, null, TimeSpan.FromMilliseconds(PollingInterval), TimeSpan.FromMilliseconds(PollingInterval));
    }

    private NotificationEvent GenerateRandomNotification()
    {
        var severities = new[] { "info", "success", "warning", "danger" };
        var titles = new[] { "System Update", "New Message", "Task Completed", "Alert", "Achievement Unlocked" };
        var messages = new[]
        {
            "Your request has been processed",
            "New data available",
            "Module loaded successfully",
            "Connection restored",
            "Cache updated"
        };

        // Drawn from the four values that GetSeverityClass and GetNotificationIcon map explicitly.
        var severity = severities[random.Next(severities.Length)];

        return new NotificationEvent
        {
            Id = Guid.NewGuid().ToString(),
            Title = titles[random.Next(titles.Length)],
            Message = messages[random.Next(messages.Length)],
            Severity = severity,
            Timestamp = DateTime.Now
        };
    }

    private void RemoveNotification(string id)
    {
        // Removes every entry with that Id; an unknown Id removes nothing but still triggers a
        // render.
        notifications.RemoveAll(n => n.Id == id);
        StateHasChanged();
    }

    /// <summary>
    /// Any unlisted value falls back to "info", e.g. "critical" becomes "info".
    /// </summary>
    private string GetSeverityClass(string severity) => severity switch
    {
        "success" => "success",
        "warning" => "warning",
        "danger" => "danger",
        _ => "info"
    };

    /// <summary>
    /// "danger" maps to the "error" icon name, and unlisted values get "info".
    /// </summary>
    private string GetNotificationIcon(string severity) => severity switch
    {
        "success" => "check_circle",
        "warning" => "warning",
        "danger" => "error",
        _ => "info"
    };

    public async ValueTask DisposeAsync()
    {
        // Set before the timer is awaited, so an initialisation still inside its connect delay
        // sees it and never starts polling.
        disposed = true;
        if (pollingTimer != null)
        {
            await pollingTimer.DisposeAsync();
        }
    }

    public class NotificationEvent
    {
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string? Message { get; set; }
        public string Severity { get; set; } = "info"; // info, success, warning, danger
        public DateTime Timestamp { get; set; }
    }
}
