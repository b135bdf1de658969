/*
 * Challenge target kinds: Turnover, equal to 1, is the only one; 0 has no name.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    public enum ChallengeTargetType
    {
        Turnover = 1
    }
}
