/*
 * Adds a short type code and an optional birthday to PersonBaseDto.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    public class ContactDto : PersonBaseDto
    {
        public short TypeId { get; set; }
        public DateTime? Birthday { get; set; }
    }
}
