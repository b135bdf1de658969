/*
 * Holds one demo for binding. It has plain values copied from a DemoDto, derived flags for display
 * and for actions, and previous and next locations that notify when set. UpdateWithDto refreshes
 * an existing item in place, as the affectations list does after a refusal.
 */
using Prism.Mvvm;
using System;
using Victoria.DelegateApp.Portable.Models.Dto;
using Victoria.DelegateApp.Portable.ViewModels.Common.Demos;

namespace Victoria.DelegateApp.Portable.ViewModels
{
    /// <summary>
    /// One demonstration. StatusId: 1 affected (Kit set), 2 to be affected, 3 refused.
    /// </summary>
    public class DemoInfoViewModel : BindableBase
    {
        private DemoLocationViewModel previousLocationDto;
        private DemoLocationViewModel nextLocationDto;

        public int Id { get; set; }
        public DateTime DemoDate { get; set; }
        public short StatusId { get; set; }
        public string Kit { get; set; }
        public string Shop { get; set; }
        public bool IsTemporary { get; set; }
        public int? OrderId { get; set; }
        public short OrderStatusId { get; set; }
        public string ProspectName { get; set; }
        public ContactInfoViewModel MainContact { get; set; }

        public bool HasOrderId => OrderId.HasValue;
        public bool HasProspect => !string.IsNullOrWhiteSpace(ProspectName);
        public string DisplayName => MainContact?.DisplayName;
        public string DisplayNameLine2 => MainContact?.DisplayLocation;
        /// <summary>
        /// Only status 2 (to be affected) can be refused or affected; both flags use the same test.
        /// </summary>
        public bool IsRefusable => StatusId == 2;
        public bool IsAffectable => StatusId == 2;

        /// <summary>
        /// Null until asked for; once asked, an empty location (Id 0) when the server has none.
        /// </summary>
        public DemoLocationViewModel PreviousLocationDto
        {
            get => previousLocationDto;
            set => SetProperty(ref previousLocationDto, value);
        }

        public DemoLocationViewModel NextLocationDto
        {
            get => nextLocationDto;
            set => SetProperty(ref nextLocationDto, value);
        }

        /// <summary>
        /// Defaults for an item built without a DTO: the current date and time, status 2 and an
        /// empty contact.
        /// </summary>
        public DemoInfoViewModel()
        {
            DemoDate = DateTime.Now;
            StatusId = 2;
            MainContact = new ContactInfoViewModel();
        }

        public DemoInfoViewModel(DemoDto dto) : this()
        {
            UpdateWithDto(dto);
        }

        public void UpdateWithDto(DemoDto dto)
        {
            // A null DTO leaves every value as it was and raises no change.
            if (dto == null)
            {
                return;
            }

            Id = dto.Id;
            DemoDate = dto.DemoDate;
            StatusId = dto.StatusId;
            Kit = dto.Kit;
            Shop = dto.Shop;
            IsTemporary = dto.IsTemporary;
            OrderId = dto.OrderId;
            OrderStatusId = dto.OrderStatusId;
            ProspectName = dto.ProspectName;
            // The contact is rebuilt from the DTO. PreviousLocationDto and NextLocationDto are not
            // touched, so locations fetched earlier survive an update.
            MainContact = new ContactInfoViewModel(dto.MainContact);

            // Every value may have changed: an empty name refreshes all bindings on this item.
            RaisePropertyChanged(string.Empty);
        }
    }
}
