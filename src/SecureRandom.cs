/*
 * Makes 8-character keys from cryptographic random bytes.
 */
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Random keys for the query-string encryption.
/// </summary>
public class SecureRandom
{
    private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";

    public string GetRandomKey()
    {
        byte[] bytes = new byte[8];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(bytes);
        }
        StringBuilder key = new StringBuilder();
        foreach (byte b in bytes)
        {
            // Each byte picks a character by remainder over the 56 letters, so byte 60 gives 60 %
            // 56 = 4, which is 'E'.
            key.Append(Letters[b % Letters.Length]);
        }
        return key.ToString();
    }
}
