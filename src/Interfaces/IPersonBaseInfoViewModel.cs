/*
 * The person data read by shared controls: editable contact fields, plus read-only display values.
 */
namespace Victoria.DelegateApp.Portable.Interfaces
{
    /// <summary>
    /// What the person controls read from a contact or a delegate.
    /// </summary>
    public interface IPersonBaseInfoViewModel
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string Street { get; set; }
        string ZipCode { get; set; }
        string City { get; set; }
        string CountryCode { get; set; }
        string Phone { get; set; }
        string Cellular { get; set; }
        string Email { get; set; }
        string LanguageCode { get; set; }
        string Comments { get; set; }

        /// <summary>
        /// These are get-only, so they can't be assigned; each implementer derives them.
        /// </summary>
        string DisplayName { get; }
        string DisplayLocation { get; }
        /// <summary>
        /// These flags decide whether the cellular and phone numbers are offered as links.
        /// </summary>
        bool MustShowCellularLink { get; }
        bool MustShowPhoneLink { get; }
    }
}
