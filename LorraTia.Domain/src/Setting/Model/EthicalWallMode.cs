/*
 * Values start at 1, so default(EthicalWallMode), which is 0, matches neither member.
 */
namespace LorraTia.Domain.Setting.Model
{
    public enum EthicalWallMode
    {
        Mandatory = 1,
        Optional = 2
    }
}
