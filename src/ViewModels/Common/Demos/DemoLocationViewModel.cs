/*
 * Copies a demo location's id, date and delegate into a view model, wrapping the delegate in a
 * PersonBaseInfoViewModel.
 */
using System;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Dto;

namespace Victoria.DelegateApp.Portable.ViewModels.Common.Demos
{
    public class DemoLocationViewModel
    {
        public int Id { get; set; }
  
        public DateTime DemoDate { get; set; }

        public IPersonBaseInfoViewModel Delegate { get; set; }

        public DemoLocationViewModel(DemoLocationDto dto)
        {
            // A null dto leaves Id at 0, DemoDate at DateTime.MinValue and Delegate null.
            if (dto != null)
            {
                this.Id = dto.Id;
                this.DemoDate = dto.DemoDate;
                this.Delegate = new PersonBaseInfoViewModel(dto.Delegate);
            }
        }
    }
}
