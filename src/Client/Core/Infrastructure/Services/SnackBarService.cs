namespace SalesModule.Client.Core.Infrastructure.Services;

/// <summary>
/// Short messages for the user; the layout shows Messages and listens to Changed.
/// </summary>
public class SnackBarService
{
    public List<(BitColor Color, string Title, string? Body)> Messages { get; } = [];

    public event Action? Changed;

    public void Info(string title, string? body = null) => Show(BitColor.Info, title, body);
    public void Error(string title, string? body = null) => Show(BitColor.Error, title, body);

    public void Dismiss(int index)
    {
        Messages.RemoveAt(index);
        Changed?.Invoke();
    }

    private void Show(BitColor color, string title, string? body)
    {
        Messages.Add((color, title, body));
        Changed?.Invoke();
    }
}
