namespace SalesModule.Shared.Features.Identity.Dtos;

/// <summary>A device key pair whose private key is encrypted under a PIN.</summary>
public class DevicePinLockDto
{
    public byte[] Salt { get; set; } = default!;
    public byte[] Iv { get; set; } = default!;
    public byte[] PublicKey { get; set; } = default!;
    public byte[] PrivateKey { get; set; } = default!;
}

/// <summary>Data sealed for a DevicePinLockDto's public key.</summary>
public class DeviceSealedDataDto
{
    public byte[] PublicKey { get; set; } = default!;
    public byte[] Iv { get; set; } = default!;
    public byte[] Data { get; set; } = default!;
}
