namespace SalesModule.Shared.Features.Identity.Dtos;

public class UserDto
{
    public Guid Id { get; set; }
    public string? UserName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? FullName { get; set; }
    /// <summary>Path of the profile image on the server, relative to its address.</summary>
    public string? ProfileImagePath { get; set; }
    /// <summary>Unix time in seconds of the user's latest activity; null without an active session.</summary>
    public long? LastSeenOn { get; set; }

    public string? DisplayName => FullName ?? DisplayUserName;
    public string? DisplayUserName => Email ?? PhoneNumber ?? UserName;

    public string? GetProfileImageUrl(AbsoluteServerAddressProvider absoluteServerAddress)
        => ProfileImagePath is null ? null : new Uri(absoluteServerAddress, ProfileImagePath).ToString();
}
