using TelbeFen.Common;

/// <summary>
/// The static BCrypt entry points that the domain services call; the work is ALCrypt's.
/// </summary>
public static class TelbeFenDLL
{
    public static string BCrypt(string input, int workFactor)
    {
        return new ALCrypt().GetHash(input, workFactor);
    }

    public static bool BCrypt_Verify(string input, string hash)
    {
        return new ALCrypt().Verify(input, hash);
    }
}
