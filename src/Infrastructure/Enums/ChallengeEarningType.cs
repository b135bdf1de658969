/*
 * Earning kinds for challenges; Cash, equal to 1, is the only value.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    public enum ChallengeEarningType
    {
        Cash = 1
    }
}
