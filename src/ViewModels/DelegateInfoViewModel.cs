/*
 * Adds the delegate type and the active and blocked flags to the shared person fields.
 */
using System;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    [Serializable]
    public class DelegateInfoViewModel : PersonBaseInfoViewModel
    {
        public DelegateType DelegateType { get; set; }

        public bool IsActive { get; set; }

        public bool IsBlocked { get; set; }

        /// <summary>
        /// Shows the first name before the last name, with the id in parentheses, which reverses
        /// the base order.
        /// </summary>
        public override string DisplayName => $"{FirstName} {LastName} ({Id})";


        public DelegateInfoViewModel()
        {
        }

        public DelegateInfoViewModel(DelegateDto dto)
            : base(dto)
        {
            // The base constructor has already copied the person fields, and this adds the
            // delegate-specific ones.
            UpdateWithDto(dto);
        }

        void UpdateWithDto(DelegateDto dto)
        {
            if (dto == null)
                return;

            this.DelegateType = dto.Type;

            this.IsActive = dto.IsActive;
            this.IsBlocked = dto.IsBlocked;
        }
    }
}
