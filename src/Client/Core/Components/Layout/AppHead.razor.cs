/*
 * Writes head content straight into the render tree: the policy component at sequence 0, then a
 * conditional robots tag.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace SalesModule.Client.Core.Components.Layout;

public class AppHead : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ContentSecurityPolicy>(0);
        builder.CloseComponent();

        if (!AppEnvironment.IsProduction() && !AppPlatform.IsBlazorHybrid)
        {
            // The fixed sequence number keeps render diffing stable when this branch appears or
            // disappears between renders.
            builder.AddMarkupContent(1, "<meta name=\"robots\" content=\"noindex, nofollow\">");
        }
    }
}
