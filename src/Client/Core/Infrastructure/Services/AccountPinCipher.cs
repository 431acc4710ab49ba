/*
 * Locks a P-256 ECDH key pair behind a PIN. CreateLock encrypts the private key with an AES-GCM
 * key derived from the PIN by PBKDF2 and keeps the salt, IV and public key. Seal needs no PIN: it
 * makes a fresh pair, derives a shared key with the lock's public key and encrypts the data. Open
 * rederives the PIN key, decrypts the private key and derives the same shared key from the sealed
 * data's public key. A wrong PIN or altered data yields null.
 */
using System.Security.Cryptography;
using System.Text;
using SalesModule.Shared.Features.Identity.Dtos;

namespace SalesModule.Client.Core.Infrastructure.Services;

public class AccountPinCipher
{
    public const int PinLength = 8;
    public const int MaxFailedAttempts = 10;

    private const int PinIterations = 600_000;

    public virtual ValueTask<bool> IsSupported() => ValueTask.FromResult(AesGcm.IsSupported);
    public async Task<DevicePinLockDto> CreateLock(string pin)
    {
        var (publicKey, privateKey) = await GenerateKeyPair();
        var salt = RandomNumberGenerator.GetBytes(16);
        var iv = RandomNumberGenerator.GetBytes(12);
        var result = new DevicePinLockDto
        {
            Salt = salt,
            Iv = iv,
            PublicKey = publicKey,
        };
        var pinKey = await DerivePinKey(Encoding.UTF8.GetBytes(pin), salt, PinIterations);
        result.PrivateKey = await Encrypt(pinKey, iv, privateKey);
        return result;
    }

    public async Task<DeviceSealedDataDto> Seal(DevicePinLockDto pinLock, byte[] data)
    {
        // Each seal gets its own ephemeral key pair, so the shared key and IV differ on every
        // call.
        var (publicKey, privateKey) = await GenerateKeyPair();
        var iv = RandomNumberGenerator.GetBytes(12);
        var result = new DeviceSealedDataDto
        {
            PublicKey = publicKey,
            Iv = iv,
        };
        var shared = await DeriveSharedKey(privateKey, pinLock.PublicKey);
        result.Data = await Encrypt(shared, iv, data);
        return result;
    }

    public async Task<byte[]?> Open(DevicePinLockDto pinLock, string pin, DeviceSealedDataDto sealedData)
    {
        var pinKey = await DerivePinKey(Encoding.UTF8.GetBytes(pin), pinLock.Salt, PinIterations);
        // A wrong PIN gives a different key, so the GCM tag check fails and Decrypt returns null
        // instead of throwing.
        var privateKey = await Decrypt(pinKey, pinLock.Iv, pinLock.PrivateKey);
        if (privateKey is null)
            return null;

        var shared = await DeriveSharedKey(privateKey, sealedData.PublicKey);
        return await Decrypt(shared, sealedData.Iv, sealedData.Data);
    }

    protected virtual ValueTask<(byte[] PublicKey, byte[] PrivateKey)> GenerateKeyPair()
    {
        using var pair = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        return ValueTask.FromResult((pair.ExportSubjectPublicKeyInfo(), pair.ExportPkcs8PrivateKey()));
    }

    protected virtual ValueTask<byte[]> DeriveSharedKey(byte[] privateKey, byte[] publicKey)
    {
        using var local = ECDiffieHellman.Create();
        local.ImportPkcs8PrivateKey(privateKey, out _);
        using var remote = ECDiffieHellman.Create();
        remote.ImportSubjectPublicKeyInfo(publicKey, out _);
        return ValueTask.FromResult(local.DeriveKeyFromHash(remote.PublicKey, HashAlgorithmName.SHA256));
    }

    /// <summary>
    /// Runs PBKDF2-SHA256 on the thread pool and yields a 32-byte key for AES-256-GCM.
    /// </summary>
    protected virtual ValueTask<byte[]> DerivePinKey(byte[] pin, byte[] salt, int iterations)
        => new(Task.Run(() => Rfc2898DeriveBytes.Pbkdf2(pin, salt, iterations, HashAlgorithmName.SHA256, 32)));

    protected virtual ValueTask<byte[]> Encrypt(byte[] key, byte[] iv, byte[] data)
    {
        using var aes = new AesGcm(key, 16);
        // Output is the ciphertext followed by the 16-byte tag; for example, 10 bytes of data give
        // a 26-byte array.
        var encrypted = new byte[data.Length + 16];
        aes.Encrypt(iv, data, encrypted.AsSpan(0, data.Length), encrypted.AsSpan(data.Length));
        return ValueTask.FromResult(encrypted);
    }

    protected virtual ValueTask<byte[]?> Decrypt(byte[] key, byte[] iv, byte[] data)
    {
        // Input shorter than the tag cannot be valid, and returning null here also avoids a
        // negative array length.
        if (data.Length < 16)
            return ValueTask.FromResult<byte[]?>(null);

        using var aes = new AesGcm(key, 16);
        var decrypted = new byte[data.Length - 16];
        try
        {
            aes.Decrypt(iv, data.AsSpan(0, decrypted.Length), data.AsSpan(decrypted.Length), decrypted);
        }
        catch (AuthenticationTagMismatchException)
        {
            return ValueTask.FromResult<byte[]?>(null);
        }
        return ValueTask.FromResult<byte[]?>(decrypted);
    }
}
