/*
 * Turns the assistant's shown-products payload into a panel of product cards. OnParamsSetAsync
 * filters `Shown.Products` into the `products` list, and BuildRenderTree reads only that list. The
 * entry at index 0 becomes the large best-match card, and every later entry becomes a compact
 * horizontal card. Each card's ask button goes through Ask, which builds a localized question
 * around the product name and hands it to the parent through OnAsk.
 */
using Microsoft.AspNetCore.Components.Rendering;
using SalesModule.Shared.Features.Products;

namespace SalesModule.Client.Core.Components.Layout.AiChat;

/// <summary>
/// Renders the products shown by the AI assistant as a recommendation, based on <see cref="Shown"/>.
/// The first recommendation gets the prominent "best match" look; any further ones are rendered as compact cards.
/// Renders an empty container when there are no products.
/// </summary>
public class ProductsCard : AppComponentBase
{
    /// <summary>
    /// Supplies both the header title, read directly at render time, and the raw product list that
    /// OnParamsSetAsync filters.
    /// </summary>
    [Parameter] public ShownProductsDto? Shown { get; set; }
    /// <summary>
    /// Receives the finished localized question text. What happens to it is left to the parent.
    /// </summary>
    [Parameter] public EventCallback<string> OnAsk { get; set; }

    /// <summary>
    /// Filtered snapshot that the render code walks instead of `Shown.Products`. Every entry in it
    /// has a non-null Product. It starts empty so the count check in BuildRenderTree has a list to
    /// test.
    /// </summary>
    private List<ProductRecommendationDto> products = new();

    /// <summary>
    /// Rebuilds the snapshot from the current `Shown`. A null `Shown` yields an empty list. Null
    /// entries and entries with a null Product are dropped. For example, [A, null, {Product =
    /// null}, B] becomes [A, B], so A is the best match and B is numbered 2.
    /// </summary>
    protected override async Task OnParamsSetAsync()
    {
        products = Shown?.Products.Where(p => p?.Product is not null).ToList() ?? [];
        await base.OnParamsSetAsync();
    }

    /// <summary>
    /// Passes `product.Name` as the format argument of the localized follow-up string, then invokes
    /// OnAsk with the resulting text. The returned task is the callback's own task.
    /// </summary>
    private Task Ask(ProductDto product)
        => OnAsk.InvokeAsync(Localizer[nameof(AppStrings.AiChatProductsTellMeMore), product.Name]);

    /// <summary>
    /// Builds the tree by hand with fixed sequence numbers per call site. Blazor's diff matches
    /// frames by these numbers, so each number must stay tied to its call. The outer div is always
    /// emitted, even when there are no products.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "products");
        builder.AddAttribute(2, "b-vx4bdptdob");

        // With no products only the empty div is rendered. There is no header and no caption.
        if (products.Count > 0)
        {
            builder.OpenComponent<BitStack>(3);
            builder.AddComponentParameter(4, "Horizontal", true);
            builder.AddComponentParameter(5, "FitHeight", true);
            builder.AddComponentParameter(6, "Gap", "0.5rem");
            builder.AddComponentParameter(7, "VerticalAlign", BitAlignment.Center);
            // Header row with an icon and the payload title. The null-conditional on `Shown` lets
            // the title render as empty rather than throw.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<BitIcon>(9);
                header.AddComponentParameter(10, "IconName", "Car");
                header.CloseComponent();

                header.OpenComponent<BitText>(12);
                header.AddComponentParameter(13, "Typography", BitTypography.Subtitle2);
                header.AddComponentParameter(14, "Weight", BitFontWeight.SemiBold);
                header.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Shown?.Title)));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            // The same sequence numbers repeat on every pass of this loop. The SetKey calls below
            // let the diff tell the repeated cards apart.
            for (int i = 0; i < products.Count; i++)
            {
                var recommendation = products[i];
                // Cannot be null here, because OnParamsSetAsync removed entries without a Product.
                var product = recommendation.Product;
                // Numbering uses the position in the filtered list, so dropped entries leave no
                // gaps. For i = 0 and a product named X the title is "1. X".
                var title = $"{i + 1}. {product.Name}";
                // Uses the bundled placeholder when no medium image URL comes back. The same path
                // is also passed as FallbackSrc to both image components.
                var image = product.GetPrimaryMediumImageUrl(AbsoluteServerAddress) ?? "_content/SalesModule.Client.Core/images/car_placeholder.png";

                // Only the first filtered product gets the best-match layout.
                if (i == 0)
                {
                    builder.OpenComponent<BitCard>(17);
                    builder.AddComponentParameter(18, "FullWidth", true);
                    builder.AddComponentParameter(19, "CoverRatio", "16 / 9");
                    builder.AddComponentParameter(20, "Class", "product");
                    builder.AddComponentParameter(21, "Href", product.PageUrl);
                    builder.AddComponentParameter(22, "Title", title);
                    builder.AddComponentParameter(23, "Subtitle", product.CategoryName);
                    // Both card styles use the same class names for title and cover, so shared
                    // styles apply to either layout.
                    builder.AddComponentParameter(24, "Classes", new BitCardClassStyles { Title = "product-name", Cover = "product-cover" });
                    // Floating over the card is a localized best-match tag.
                    builder.AddAttribute(25, "FloatingActions", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<BitTag>(26);
                        actions.AddComponentParameter(27, "Size", BitSize.Small);
                        actions.AddComponentParameter(28, "Color", BitColor.Primary);
                        actions.AddComponentParameter(29, "Text", (string)Localizer[nameof(AppStrings.AiChatProductsBestMatch)]);
                        actions.CloseComponent();
                    }));
                    builder.AddAttribute(30, "Cover", (RenderFragment)(cover =>
                    {
                        cover.OpenComponent<BitImage>(31);
                        cover.AddComponentParameter(32, "FadeIn", true);
                        cover.AddComponentParameter(33, "MaximizeFrame", true);
                        cover.AddComponentParameter(34, "ImageFit", BitImageFit.CenterCover);
                        cover.AddComponentParameter(35, "Alt", product.PrimaryImageAltText);
                        cover.AddComponentParameter(36, "FallbackSrc", "_content/SalesModule.Client.Core/images/car_placeholder.png");
                        cover.AddComponentParameter(37, "Src", image);
                        cover.CloseComponent();
                    }));
                    // The highlight stack is emitted only when the recommendation has highlights,
                    // so an empty wrapper never appears.
                    builder.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
                    {
                        if (recommendation.Highlights.Count > 0)
                        {
                            content.OpenComponent<BitStack>(39);
                            content.AddComponentParameter(40, "Horizontal", true);
                            content.AddComponentParameter(41, "Wrap", true);
                            content.AddComponentParameter(42, "FitHeight", true);
                            content.AddComponentParameter(43, "Gap", "0.25rem");
                            content.AddAttribute(44, "ChildContent", (RenderFragment)(tags =>
                            {
                                // One outlined success tag with a check icon per highlight string,
                                // in list order.
                                foreach (var highlight in recommendation.Highlights)
                                {
                                    tags.OpenComponent<BitTag>(45);
                                    tags.AddComponentParameter(46, "Text", highlight);
                                    tags.AddComponentParameter(47, "Size", BitSize.Small);
                                    tags.AddComponentParameter(48, "Color", BitColor.Success);
                                    tags.AddComponentParameter(49, "Variant", BitVariant.Outline);
                                    tags.AddComponentParameter(50, "IconName", "Accept");
                                    tags.CloseComponent();
                                }
                            }));
                            content.CloseComponent();
                        }
                    }));
                    // Footer row with the formatted price on the left and the ask button after a
                    // spacer.
                    builder.AddAttribute(51, "Footer", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<BitStack>(52);
                        footer.AddComponentParameter(53, "Horizontal", true);
                        footer.AddComponentParameter(54, "FitHeight", true);
                        footer.AddComponentParameter(55, "VerticalAlign", BitAlignment.Center);
                        footer.AddAttribute(56, "ChildContent", (RenderFragment)(row =>
                        {
                            row.OpenComponent<BitText>(57);
                            row.AddComponentParameter(58, "Numeric", true);
                            row.AddComponentParameter(59, "Color", BitColor.Primary);
                            row.AddComponentParameter(60, "Typography", BitTypography.H6);
                            row.AddAttribute(61, "ChildContent", (RenderFragment)(price => price.AddContent(62, product.FormattedPrice)));
                            row.CloseComponent();

                            row.OpenComponent<BitSpacer>(64);
                            row.CloseComponent();

                            row.OpenComponent<BitButton>(66);
                            row.AddComponentParameter(67, "Size", BitSize.Small);
                            row.AddComponentParameter(68, "Variant", BitVariant.Text);
                            row.AddComponentParameter(69, "IconName", "Chat");
                            // The handler runs only when the button is clicked, long after the
                            // loop has moved on. It therefore captures `product`, a local declared
                            // inside the loop body, so each button asks about its own product.
                            row.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(() => Ask(product))));
                            row.AddAttribute(71, "ChildContent", (RenderFragment)(label => label.AddContent(72, (string)Localizer[nameof(AppStrings.AiChatProductsAsk)])));
                            row.CloseComponent();
                        }));
                        footer.CloseComponent();
                    }));
                    // Keys the card by product id so that, when the recommendation list changes
                    // order, card instances follow their products instead of their positions. It
                    // has to be set before the component is closed.
                    builder.SetKey(product.Id);
                    builder.CloseComponent();

                    // The "also a good fit" caption appears only when at least one compact card
                    // will follow.
                    if (products.Count > 1)
                    {
                        builder.OpenComponent<BitText>(73);
                        builder.AddComponentParameter(74, "Typography", BitTypography.Caption1);
                        builder.AddComponentParameter(75, "Color", BitColor.SecondaryForeground);
                        builder.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, (string)Localizer[nameof(AppStrings.AiChatProductsAlsoAGoodFit)])));
                        builder.CloseComponent();
                    }
                }
                else
                {
                    // Compact layout: a horizontal small card with a narrow cover and no
                    // highlights or footer.
                    builder.OpenComponent<BitCard>(78);
                    builder.AddComponentParameter(79, "FullWidth", true);
                    builder.AddComponentParameter(80, "Horizontal", true);
                    builder.AddComponentParameter(81, "CoverWidth", "5.5rem");
                    builder.AddComponentParameter(82, "Size", BitSize.Small);
                    builder.AddComponentParameter(83, "Class", "product");
                    builder.AddComponentParameter(84, "Href", product.PageUrl);
                    builder.AddComponentParameter(85, "Title", title);
                    // Price and category share the subtitle, joined by a middle dot, because this
                    // layout has no price footer.
                    builder.AddComponentParameter(86, "Subtitle", product.FormattedPrice + " · " + product.CategoryName);
                    builder.AddComponentParameter(87, "Classes", new BitCardClassStyles { Title = "product-name", Cover = "product-cover" });
                    builder.AddAttribute(88, "Cover", (RenderFragment)(cover =>
                    {
                        cover.OpenComponent<BitImage>(89);
                        cover.AddComponentParameter(90, "MaximizeFrame", true);
                        cover.AddComponentParameter(91, "ImageFit", BitImageFit.CenterCover);
                        cover.AddComponentParameter(92, "Alt", product.PrimaryImageAltText);
                        cover.AddComponentParameter(93, "FallbackSrc", "_content/SalesModule.Client.Core/images/car_placeholder.png");
                        cover.AddComponentParameter(94, "Src", image);
                        cover.CloseComponent();
                    }));
                    builder.AddAttribute(95, "Actions", (RenderFragment)(actions =>
                    {
                        // Looked up once and used for both the tooltip title and the aria label.
                        // The button is icon-only, so this gives it an accessible name.
                        var askText = (string)Localizer[nameof(AppStrings.AiChatProductsAsk)];
                        actions.OpenComponent<BitButton>(96);
                        actions.AddComponentParameter(97, "IconOnly", true);
                        actions.AddComponentParameter(98, "Size", BitSize.Small);
                        actions.AddComponentParameter(99, "Variant", BitVariant.Text);
                        actions.AddComponentParameter(100, "IconName", "Chat");
                        actions.AddComponentParameter(101, "Title", askText);
                        actions.AddComponentParameter(102, "AriaLabel", askText);
                        // Same per-iteration capture as the best-match button. A click on any
                        // compact card sends that card's product name through Ask.
                        actions.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(() => Ask(product))));
                        actions.CloseComponent();
                    }));
                    builder.SetKey(product.Id);
                    builder.CloseComponent();
                }
            }
        }

        // Closes the wrapper div opened at the top. This happens on every path, including the
        // empty one.
        builder.CloseElement();
    }
}
