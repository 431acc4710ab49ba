/*
 * Keeps the handlers of each message name in a dictionary guarded by a lock.
 */
namespace SalesModule.Client.Core.Infrastructure.Services;

/// <summary>
/// In-app messages: Subscribe returns the action that unsubscribes, Publish runs every handler of the message.
/// </summary>
public class PubSubService
{
    private readonly Dictionary<string, List<Func<object?, Task>>> handlers = [];

    public Action Subscribe(string message, Func<object?, Task> handler)
    {
        lock (handlers)
        {
            if (handlers.TryGetValue(message, out var list) is false)
                handlers[message] = list = [];
            list.Add(handler);
        }
        // The returned action removes only this handler; the message's list stays, even when
        // empty.
        return () => { lock (handlers) handlers[message].Remove(handler); };
    }

    public Task Publish(string message, object? payload = null)
    {
        Func<object?, Task>[] current;
        lock (handlers)
            current = handlers.TryGetValue(message, out var list) ? [.. list] : [];
        return Task.WhenAll(current.Select(handler => handler(payload)));
    }
}
