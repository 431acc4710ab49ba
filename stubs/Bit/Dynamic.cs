/*
 * Stand-in helper: renders an element whose tag name is chosen at run time.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Bit.BlazorUI;

public class Dynamic : ComponentBase
{
    [Parameter] public string Element { get; set; } = "div";
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Dir { get; set; }
    [Parameter] public Dictionary<string, object>? HtmlAttributes { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, Element);
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", Class);
        builder.AddAttribute(3, "style", Style);
        builder.AddAttribute(4, "dir", Dir);
        builder.AddMultipleAttributes(5, HtmlAttributes);
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}
