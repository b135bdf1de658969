/*
 * Describes one side-menu entry with a title, icon, target type and path; IsAvailable is true
 * unless it is set otherwise.
 */
using System;

namespace Victoria.DelegateApp.Portable.Models
{
    public class SlideMenuItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool IsAvailable { get; set; } = true;
        public string Path { get; set; }
    }
}
