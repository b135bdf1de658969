/*
 * Describes one demo: its date, status, kit and shop, an optional order, the prospect's name, and
 * the linked DelegateDto and ContactDto. OrderId is nullable but OrderStatusId is not, so
 * OrderStatusId reads 0 when nothing sets it.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models.Dto
{
    /// <summary>
    /// StatusId: 1 affected (Kit set), 2 to be affected, 3 refused.
    /// </summary>
    public class DemoDto
    {
        public int Id { get; set; }
        public DateTime DemoDate { get; set; }
        public short StatusId { get; set; }
        public string Kit { get; set; }
        public string Shop { get; set; }
        public bool IsTemporary { get; set; }
        public int? OrderId { get; set; }
        public short OrderStatusId { get; set; }
        public string ProspectName { get; set; }
        public DelegateDto Delegate { get; set; }
        public ContactDto MainContact { get; set; }
    }
}
