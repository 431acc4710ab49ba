/*
 * Renders an application information card in code rather than markup. BuildRenderTree wraps a
 * full-size BitCard in a left-to-right direction cascade, and BuildCardContent stacks inside it a
 * header, a separator, a detail grid and an optional note, with BuildHeader and BuildDetails
 * filling the header and the grid. Detail rows come from the optional string parameters, each
 * shown only when not blank, and from build metadata read once from the assembly's
 * AssemblyMetadata attributes into static fields. Both AddInfoItem overloads wrap each row in its
 * own region so that rows can share inner sequence numbers, and Link supplies the fragments for
 * the build rows.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components.Rendering;

namespace SalesModule.Client.Core.Components.Common;

/// <summary>
/// Shows an application's identity, version and runtime details as a Bit.BlazorUI card.
/// </summary>
public class AppInfoCard : AppComponentBase
{
    /// <summary>
    /// Marker attribute added with no value to every plain HTML element this component emits, so
    /// that scoped styles keyed on it apply; Bit components such as BitStack do not receive it.
    /// </summary>
    private const string ScopeAttribute = "b-wxfdet54af";

    /// <summary>
    /// EditorRequired is only checked by tooling, so AppName can still arrive null at runtime;
    /// Monogram copes with that by falling back to "?".
    /// </summary>
    [Parameter, EditorRequired] public string AppName { get; set; }

    [Parameter, EditorRequired] public string AppVersion { get; set; }

    /// <summary>
    /// Operating system / platform label, e.g. "Windows 14.0".
    /// </summary>
    [Parameter] public string? Platform { get; set; }

    /// <summary>
    /// e.g. "Development" or "Production".
    /// </summary>
    [Parameter, EditorRequired] public string Environment { get; set; }

    /// <summary>
    /// Current OS process id; pass null/empty (e.g. on web) to hide the row.
    /// </summary>
    [Parameter] public string? ProcessId { get; set; }

    /// <summary>
    /// Browser engine for hybrid apps, e.g. "WebView2 121.0.2277.106" (Windows) or "iOS 17.5" (iOS).
    /// Pass null/empty to hide; purely informational, not used for logic.
    /// </summary>
    [Parameter] public string? WebView { get; set; }

    /// <summary>
    /// Device/OS maker, e.g. Apple, Dell, Microsoft; pass null/empty to hide.
    /// </summary>
    [Parameter] public string? Oem { get; set; }

    /// <summary>
    /// Signing certificate identity (certificate subject); pass null/empty to hide.
    /// </summary>
    [Parameter] public string? Signer { get; set; }

    /// <summary>
    /// Optional extra content rendered below the build details (markup only).
    /// </summary>
    [Parameter]
    public RenderFragment? Note { get; set; }

    // Build identity is read from <AssemblyMetadata> attributes, never computed at runtime.
    private static string? Metadata(string key) =>
        typeof(AppInfoCard).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value is { Length: > 0 } value ? value : null;

    /// <summary>
    /// Static readonly, so Metadata runs once when the type is initialised. It returns null both
    /// when no attribute has the key and when the value is empty, and it takes the first match if a
    /// key repeats.
    /// </summary>
    private static readonly string? repositoryUrl = Metadata("SourceRepositoryUrl");
    private static readonly string? commit = Metadata("SourceCommit");
    private static readonly string? buildRunUrl = Metadata("BuildRunUrl");
    private static readonly string? attestationsUrl = Metadata("BuildAttestationsUrl");

    /// <summary>
    /// Takes the first character after trimming and upper-cases it, so "  sales" becomes "S"; a
    /// null, empty or whitespace-only name gives "?".
    /// </summary>
    private string Monogram => !string.IsNullOrWhiteSpace(AppName) ? AppName.Trim()[..1].ToUpperInvariant() : "?";

    /// <summary>
    /// The match ignores case, so "Prod" maps to Success and "DEV" to Warning; any other value,
    /// such as "Staging", or a null Environment falls through to Info.
    /// </summary>
    private BitColor EnvironmentColor => Environment?.ToLowerInvariant() switch
    {
        "production" or "prod" => BitColor.Success,
        "development" or "dev" => BitColor.Warning,
        _ => BitColor.Info,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascades left-to-right direction to the Bit components below, so the card lays out the
        // same way whatever direction surrounds it.
        builder.OpenComponent<CascadingValue<BitDir>>(0);
        builder.AddComponentParameter(1, "Value", BitDir.Ltr);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cascade =>
        {
            cascade.OpenComponent<BitCard>(3);
            cascade.AddComponentParameter(4, "FullSize", true);
            cascade.AddComponentParameter(5, "Class", "app-info-card");
            cascade.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildCardContent);
            cascade.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCardContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BitStack>(3);
            content.AddComponentParameter(4, "Horizontal", true);
            content.AddComponentParameter(5, "VerticalAlign", BitAlignment.Center);
            content.AddComponentParameter(6, "Gap", "0.85rem");
            content.AddComponentParameter(7, "Wrap", true);
            content.AddComponentParameter(8, "ChildContent", (RenderFragment)BuildHeader);
            content.CloseComponent();

            content.OpenComponent<BitSeparator>(9);
            content.CloseComponent();

            // Each call to BuildDetails emits its rows inside region 13, so the row sequence
            // numbers 0 to 7 it uses cannot collide with the sequence numbers in this fragment.
            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "info-grid");
            content.AddAttribute(12, ScopeAttribute);
            content.OpenRegion(13);
            BuildDetails(content);
            content.CloseRegion();
            content.CloseElement();

            // With no Note supplied, no BitMessage is emitted at all, rather than an empty one.
            if (Note is not null)
            {
                content.OpenComponent<BitMessage>(14);
                content.AddComponentParameter(15, "Color", BitColor.Info);
                content.AddComponentParameter(16, "Multiline", true);
                content.AddComponentParameter(17, "Class", "app-info-note");
                content.AddComponentParameter(18, "ChildContent", Note);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-monogram");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, Monogram);
        builder.CloseElement();

        builder.OpenComponent<BitStack>(4);
        builder.AddComponentParameter(5, "Gap", "0");
        builder.AddComponentParameter(6, "Grows", true);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(titles =>
        {
            titles.OpenComponent<BitText>(8);
            titles.AddComponentParameter(9, "Typography", BitTypography.H5);
            titles.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, AppName)));
            titles.CloseComponent();

            titles.OpenComponent<BitText>(12);
            titles.AddComponentParameter(13, "Class", "app-latin-digits");
            titles.AddComponentParameter(14, "Typography", BitTypography.Body2);
            titles.AddComponentParameter(15, "Color", BitColor.SecondaryForeground);
            titles.AddComponentParameter(16, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(17, "Version ");
                text.AddContent(18, AppVersion);
            }));
            titles.CloseComponent();
        }));
        builder.CloseComponent();

        // The tag colour follows EnvironmentColor, while the text shows Environment exactly as
        // passed, without normalising its case.
        builder.OpenComponent<BitTag>(19);
        builder.AddComponentParameter(20, "Text", Environment);
        builder.AddComponentParameter(21, "Size", BitSize.Small);
        builder.AddComponentParameter(22, "Variant", BitVariant.Outline);
        builder.AddComponentParameter(23, "Color", EnvironmentColor);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each row has a fixed sequence number whether or not earlier rows appear, so the diff still
    /// matches a row to itself when a neighbouring value becomes blank.
    /// </summary>
    private void BuildDetails(RenderTreeBuilder builder)
    {
        if (!string.IsNullOrWhiteSpace(Platform))
            AddInfoItem(builder, 0, "Operating system", Platform);

        if (!string.IsNullOrWhiteSpace(WebView))
            AddInfoItem(builder, 1, "Web view", WebView);

        if (!string.IsNullOrWhiteSpace(Oem))
            AddInfoItem(builder, 2, "Manufacturer", Oem);

        if (!string.IsNullOrWhiteSpace(ProcessId))
            AddInfoItem(builder, 3, "Process ID", ProcessId);

        if (!string.IsNullOrWhiteSpace(Signer))
            AddInfoItem(builder, 4, "Signed by", Signer);

        // The build rows appear only when the repository URL, the commit and the run URL are all
        // present; the attestations link is an optional extra on top of those three.
        if (repositoryUrl != null && commit != null && buildRunUrl != null)
        {
            AddInfoItem(builder, 5, "Built by", Link(buildRunUrl, "GitHub Actions"));
            // Links to repositoryUrl + "/tree/" + commit and shows at most seven characters, so
            // "a1b2c3d4e5" is shown as "a1b2c3d"; a shorter commit is shown whole.
            AddInfoItem(builder, 6, "Source", Link(repositoryUrl + "/tree/" + commit, commit[..Math.Min(7, commit.Length)]));

            if (attestationsUrl != null)
                AddInfoItem(builder, 7, "Verify", Link(attestationsUrl, "Build attestations"));
        }
    }

    /// <summary>
    /// Adapts a plain string to the fragment overload by wrapping it in a fragment that writes it
    /// as text content.
    /// </summary>
    private static void AddInfoItem(RenderTreeBuilder builder, int sequence, string label, string? value) =>
        AddInfoItem(builder, sequence, label, (RenderFragment)(content => content.AddContent(0, value)));

    private static void AddInfoItem(RenderTreeBuilder builder, int sequence, string label, RenderFragment value)
    {
        // Opening a region restarts sequence numbering inside it, so every row can reuse the inner
        // numbers 0 to 11 while the caller's sequence argument keeps the rows apart.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "info-item");
        builder.AddAttribute(2, ScopeAttribute);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "info-label");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, label);
        builder.CloseElement();

        // Emits a newline between the label span and the value span as raw markup.
        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "info-value");
        builder.AddAttribute(10, ScopeAttribute);
        builder.AddContent(11, value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private static RenderFragment Link(string href, string text) => builder =>
    {
        builder.OpenComponent<BitLink>(0);
        builder.AddComponentParameter(1, "Href", href);
        // Target "_blank" makes every build link open in a new browsing context instead of
        // replacing the app.
        builder.AddComponentParameter(2, "Target", "_blank");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
        builder.CloseComponent();
    };
}
