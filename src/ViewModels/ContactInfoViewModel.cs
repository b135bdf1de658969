/*
 * Adds a type id and an optional birthday to the person view model, copied from a ContactDto. The
 * parameterless constructor leaves both at their defaults.
 */
using System;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    [Serializable]
    public class ContactInfoViewModel: PersonBaseInfoViewModel
    {
        public short TypeId { get; set; }
        public DateTime? Birthday { get; set; }

        public ContactInfoViewModel() { }
        public ContactInfoViewModel(ContactDto dto): base(dto)
        {
            UpdateWithDto(dto);
        }

        /// <summary>
        /// A null dto leaves TypeId at 0 and Birthday null.
        /// </summary>
        private void UpdateWithDto(ContactDto dto)
        {
            if (dto == null)
                return;

            TypeId = dto.TypeId;
            Birthday = dto.Birthday;
        }

    }
}
