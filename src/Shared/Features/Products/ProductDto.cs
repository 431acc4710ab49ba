namespace SalesModule.Shared.Features.Products;

public class ProductDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = default!;
    public string? CategoryName { get; set; }
    public string? Description { get; set; }
    public decimal Price { get; set; }
    /// <summary>Path of the product's medium image on the server, relative to its address.</summary>
    public string? PrimaryMediumImagePath { get; set; }

    public string FormattedPrice => Price.ToString("C");
    public string PageUrl => $"/products/{Id}";
    public string PrimaryImageAltText => Name;

    public string? GetPrimaryMediumImageUrl(AbsoluteServerAddressProvider absoluteServerAddress)
        => PrimaryMediumImagePath is null ? null : new Uri(absoluteServerAddress, PrimaryMediumImagePath).ToString();
}

public class ProductRecommendationDto
{
    public ProductDto? Product { get; set; }
    public List<string> Highlights { get; set; } = [];
}

/// <summary>The products the AI assistant shows for a prompt, under a title.</summary>
public class ShownProductsDto
{
    public string? Title { get; set; }
    public List<ProductRecommendationDto?> Products { get; set; } = [];
}
