/*
 * A lighter demo record with only its id, date and delegate.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class DemoLocationDto
    {
        public int Id { get; set; }
        public DateTime DemoDate { get; set; }
        public DelegateDto Delegate { get; set; }
    }
}
