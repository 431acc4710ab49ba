using SalesModule.Shared.Features.Products;

namespace SalesModule.Shared.Features.Chatbot;

/// <summary>The AI assistant's API: answers a prompt with the products it shows.</summary>
public interface IChatbotController
{
    Task<ShownProductsDto> Ask(string prompt, CancellationToken cancellationToken);
}
