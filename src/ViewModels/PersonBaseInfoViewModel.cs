/*
 * Holds a person's identity, address and contact details for display, copied from a PersonBaseDto.
 * Derived properties build the display name, the location line and the initials. They also decide
 * whether phone numbers are shown as links.
 */
using System;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    [Serializable]
    public class PersonBaseInfoViewModel : BindableBase, IPersonBaseInfoViewModel
    {
        public int Id { get; set; }

        public string Gender { get; set; }

        public string FirstName { get; set; }
        public string LastName { get; set; }

        public string Street { get; set; }

        public string StreetComplement { get; set; }

        public string ZipCode { get; set; }

        public string City { get; set; }

        public virtual string DisplayName => $"{LastName} {FirstName}";
        public string DisplayLocation => $"{ZipCode} {City}";

        public string Initials
        {
            get
            {
                // The last-name initial comes first, then the first-name initial, each
                // upper-cased, and a blank part adds nothing. LastName "abc" with FirstName "xyz"
                // gives "AX", and a blank FirstName gives "A".
                return $"{(!string.IsNullOrWhiteSpace(LastName) ? LastName[0].ToString().ToUpper() : "")}{(!string.IsNullOrWhiteSpace(FirstName) ? FirstName[0].ToString().ToUpper() : "")}";
            }
        }

        public string CountryCode { get; set; }

        public string Phone { get; set; }

        public string Cellular { get; set; }


        public string Email { get; set; }

        public string LanguageCode { get; set; }

        public string Comments { get; set; }

        public string[] Tags { get; set; }

        /// <summary>
        /// Links appear only on phones and only for numbers longer than 6 characters.
        /// </summary>
        public bool MustShowCellularLink => Device.Idiom == TargetIdiom.Phone && !string.IsNullOrWhiteSpace(Cellular) && Cellular.Length > 6;
        public bool MustShowPhoneLink => Device.Idiom == TargetIdiom.Phone && !string.IsNullOrWhiteSpace(Phone) && Phone.Length > 6;

        public PersonBaseInfoViewModel() { }

        public PersonBaseInfoViewModel(PersonBaseDto dto)
        {
            UpdateWithDto(dto);
        }

        void UpdateWithDto(PersonBaseDto dto)
        {
            // A null dto leaves all properties at their defaults.
            if (dto == null)
                return;

            this.Id = dto.Id;
            this.Gender = dto.Gender;
            // Names and email are trimmed, so the first character Initials uses is not a leading
            // space. The other fields are copied as given.
            this.FirstName = dto.FirstName?.Trim();
            this.LastName = dto.LastName?.Trim();
            this.Street = dto.Street;
            this.StreetComplement = dto.StreetComplement;
            this.ZipCode = dto.ZipCode;
            this.City = dto.City;
            this.CountryCode = dto.CountryCode;
            this.LanguageCode = dto.LanguageCode;
            this.Phone = dto.Phone;
            this.Cellular = dto.Cellular;
            this.Tags = dto.Tags;
            this.Email = dto.Email?.Trim();
            this.Comments = dto.Comments;
        }
    }
}
