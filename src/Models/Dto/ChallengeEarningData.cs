/*
 * Holds one earning of a challenge: its earning type, a numeric value and a description.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ChallengeEarningData
    {
        public ChallengeEarningType Type { get; set; }
        public double Value { get; set; }
        public string Description { get; set; }
    }
}
