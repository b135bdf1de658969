/*
 * Describes one challenge by index, id, the delegate type it targets, its challenge type, its name
 * and its description; it holds data only.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models
{
    public class ChallengeInfo
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public DelegateType DelegateType { get; set; }
        public ChallengeType ChallengeType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
