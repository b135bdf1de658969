/*
 * Describes one profile a user can act under. Its country context and numeric delegate id are both
 * derived from UserId, alongside role, names, image, language, status flags and related ids.
 */
using Victoria.DelegateApp.Portable.Infrastructure.Enums;

namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class UserContext
    {
        public string UserId { get; set; }
        public string Id => UserId;
        public string FullName { get; set; }
        public string FirstName { get; set; }

        public int DelegateId
        {
            get
            {
                // This expects a two-character prefix followed by digits; for example, "FR1234"
                // gives 1234. A UserId shorter than two characters throws
                // ArgumentOutOfRangeException, and a non-numeric remainder throws FormatException.
                return UserId == null ? 0 : int.Parse(UserId.Substring(2, UserId.Length - 2));
            }
        }

        public DelegateType DelegateType { get; set; }
        public string Context
        {
            get
            {
                // For "FR1234" this returns "FR", and GetApiBase then compares it
                // case-insensitively. Without a UserId it is "fr".
                return UserId == null ? "fr" : UserId.Substring(0, 2);
            }
        }
        public string ProfileImage { get; set; }
        public string Language { get; set; }
        public bool IsActive { get; set; }
        public bool IsLoaded { get; set; }
        public System.DateTime LoadedDate { get; set; }
        public bool IsDefault { get; set; }
        public bool IsConnectedAs { get; set; }

        public int CdgId { get; set; }
        public int RsId { get; set; }
        public int CompanyId { get; set; }
        public int LastChallengeId { get; set; }

        public bool IsPerformingVics { get; set; }

        public UserContext()
        {

        }

        public UserContext(string userId, DelegateType delegateType, string fullName, string profileImage)
        {
            UserId = userId;
            DelegateType = delegateType;
            FullName = fullName;
            ProfileImage = profileImage;
        }
    }
}
