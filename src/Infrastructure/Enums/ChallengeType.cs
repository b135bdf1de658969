/*
 * Challenge kinds: Monthly is 1 and Yearly is 2; 0 has no name.
 */
namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    public enum ChallengeType
    {
        Monthly = 1,
        Yearly = 2
    }
}
