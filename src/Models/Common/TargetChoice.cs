/*
 * Describes one option for who a message is aimed at: a numeric id, the delegate role it belongs
 * to and a localised display name. AppState builds the fixed list of these options.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class TargetChoice
    {
        public short Id { get; set; }
        public DelegateType DelegateType { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// TargetType and RootTargetType return DelegateType.Delegate whatever DelegateType holds.
        /// </summary>
        public DelegateType TargetType
        {
            get
            {
                return DelegateType.Delegate;
            }
        }

        public DelegateType RootTargetType
        {
            get
            {
                return DelegateType.Delegate;
            }
        }

        public TargetChoice(short id, DelegateType delegateType, string displayName)
        {
            Id = id;
            DelegateType = delegateType;
            DisplayName = displayName;
        }
    }
}
