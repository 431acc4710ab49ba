/*
 * Stand-in base for the Bit.BlazorUI components: the parameters every component here takes.
 */
using Microsoft.AspNetCore.Components;

namespace Bit.BlazorUI;

public abstract class BitComponentBase : ComponentBase
{
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public BitDir? Dir { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? HtmlAttributes { get; set; }

    protected string? DirText => Dir?.ToString().ToLowerInvariant();

    protected static string? Css(params string?[] names) => string.Join(" ", names.Where(n => string.IsNullOrWhiteSpace(n) is false)) is { Length: > 0 } joined ? joined : null;
}
