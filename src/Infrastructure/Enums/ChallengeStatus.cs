/*
 * Challenge states: None is 0, the default, then Ongoing, Succeed and Failed.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    public enum ChallengeStatus
    {
        None = 0,
        Ongoing = 1,
        Succeed = 2,
        Failed = 3
    }
}
