/*
 * Stand-in for Bit.Butil's keyboard API: Subscribe really listens for the key through
 * wwwroot/bit-stubs.js and calls the handler; disposing the subscription removes the listener.
 */
using Microsoft.JSInterop;

namespace Bit.Butil;

[Flags]
public enum ButilModifiers { None = 0, Alt = 1, Ctrl = 2, Meta = 4, Shift = 8 }

public class Keyboard(IJSRuntime js)
{
    public async Task<ButilSubscription> Subscribe(string code, Func<ValueTask> handler, ButilModifiers modifiers = ButilModifiers.None,
        bool preventDefault = true, bool stopPropagation = true, bool repeat = false)
    {
        var subscription = new ButilSubscription(js, handler);
        await js.InvokeVoidAsync("bitStubs.subscribeKey", subscription.Reference, subscription.Id, code,
            modifiers.HasFlag(ButilModifiers.Alt), modifiers.HasFlag(ButilModifiers.Ctrl), modifiers.HasFlag(ButilModifiers.Meta),
            modifiers.HasFlag(ButilModifiers.Shift), preventDefault, stopPropagation, repeat);
        return subscription;
    }
}

public sealed class ButilSubscription : IAsyncDisposable
{
    private readonly IJSRuntime js;
    private readonly Func<ValueTask> handler;

    internal ButilSubscription(IJSRuntime js, Func<ValueTask> handler)
    {
        this.js = js;
        this.handler = handler;
        Reference = DotNetObjectReference.Create(this);
    }

    public Guid Id { get; } = Guid.NewGuid();
    internal DotNetObjectReference<ButilSubscription> Reference { get; }

    [JSInvokable]
    public ValueTask OnKey() => handler();

    public async ValueTask DisposeAsync()
    {
        try { await js.InvokeVoidAsync("bitStubs.unsubscribeKey", Id); }
        finally { Reference.Dispose(); }
    }
}
