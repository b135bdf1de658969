/*
 * Describes a selectable theme by name, resource type, Xamarin.Forms colour and a selected flag.
 */
using System;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable.Models
{
    public class Theme
    {
        public string Name { get; set; }
        public Type ResourceType { get; set; }
        public Color Color { get; set; }
        public bool IsSelected { get; set; }
    }
}
