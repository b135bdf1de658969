/*
 * Holds a single claim as a type and value pair of strings.
 */
namespace Victoria.DelegateApp.Portable.Models.Common
{
    public class UserClaim
    {
        public string Type { get; set; }
        public string Value { get; set; }

        public UserClaim(string type, string value)
        {
            Type = type;
            Value = value;
        }
    }
}
