/*
 * Holds one challenge with its period, date range, target delegate type, and lists of targets and
 * earnings, and looks up a single target value by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Dto;
namespace Victoria.DelegateApp.Portable.Models
{
    public class ChallengeInfoData
    {
        public int ChallengeId { get; set; }
        public int Index { get; set; }
        public string Period { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DelegateType TargetDelegateType { get; set; }
        public ChallengeType ChallengeType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<ChallengeTargetData> Targets { get; set; }
        public IList<ChallengeEarningData> Earnings { get; set; }

        /// <summary>
        /// Returns the value of the first target whose Type matches, or 0 when none matches, so a
        /// missing target reads the same as a target of 0. Targets must be non-null, because
        /// FirstOrDefault is called on it directly.
        /// </summary>
        public double GetTarget(ChallengeTargetType targetType)
        {
            var target = Targets.FirstOrDefault(f => f.Type == targetType);
            if (target == null)
            {
                return 0;
            }
            return target.Value;
        }
    }
}
