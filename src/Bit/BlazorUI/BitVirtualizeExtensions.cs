/*
 * Scrolls the list to its start without a spinner, then reloads its data.
 */
namespace Bit.BlazorUI;

public static class BitVirtualizeExtensions
{
    public static async Task RefreshFromStartAsync<TItem>(this BitVirtualize<TItem> list)
    {
        await list.ScrollToStartAsync(showSpinner: false);
        await list.RefreshDataAsync();
    }
}
