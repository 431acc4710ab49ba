/*
 * Stand-in for the AI chat assistant: answers a prompt with the products of data/products.json whose
 * name, category or description share words with it, best match first.
 */
using System.Text.Json;
using SalesModule.Shared.Features.Chatbot;
using SalesModule.Shared.Features.Products;

namespace SalesModule.StandIns;

public class ChatbotControllerStandIn(string dataPath) : IChatbotController
{
    public Task<ShownProductsDto> Ask(string prompt, CancellationToken cancellationToken)
    {
        var products = JsonSerializer.Deserialize<List<ProductDto>>(File.ReadAllText(dataPath), JsonSerializerOptions.Web)!;
        var words = Words(prompt);
        var matches = products
            .Select(product => (Product: product, Matched: Words($"{product.Name} {product.CategoryName} {product.Description}").Intersect(words).ToList()))
            .Where(match => match.Matched.Count > 0)
            .OrderByDescending(match => match.Matched.Count)
            .Take(3)
            .ToList();

        return Task.FromResult(new ShownProductsDto
        {
            Title = matches.Count == 0 ? "No product matches your question." : $"{matches.Count} product(s) match your question.",
            Products = [.. matches.Select(match => new ProductRecommendationDto { Product = match.Product, Highlights = match.Matched })]
        });
    }

    /// <summary>Lower-case words of three or more letters.</summary>
    private static HashSet<string> Words(string text)
        => text.ToLowerInvariant().Split(text.Where(c => char.IsLetterOrDigit(c) is false).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
            .Where(word => word.Length >= 3).ToHashSet();
}
