/*
 * Stand-in for the app's sign-in modal: signing in is the sign-in stand-in's job here (every visitor
 * is the signed-in demo user), so the modal is plain and reports that no new sign-in happened.
 */
namespace SalesModule.Client.Core.Infrastructure.Services;

public class SignInModalService
{
    public Task<bool> SignIn() => Task.FromResult(false);
}
