/*
 * Pairs a ChallengeTargetType with a numeric Value; nothing here checks the value.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ChallengeTargetData
    {
        public ChallengeTargetType Type { get; set; }
        public double Value { get; set; }
    }
}
