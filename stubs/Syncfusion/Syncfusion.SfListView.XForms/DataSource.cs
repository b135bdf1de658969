// Stand-in for Syncfusion's data source of the list view (Syncfusion.DataSource), written from the app's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Syncfusion.DataSource
{
    /// <summary>How the list groups its items: by a key selector, or else by the named property.</summary>
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        public Func<object, object> KeySelector { get; set; }

        public object GetKey(object item)
        {
            if (KeySelector != null)
            {
                return KeySelector(item);
            }
            if (item == null || string.IsNullOrEmpty(PropertyName))
            {
                return null;
            }
            return item.GetType().GetRuntimeProperty(PropertyName)?.GetValue(item);
        }
    }

    /// <summary>One group of the list: the binding context of a group header.</summary>
    public class GroupResult
    {
        public GroupResult(object key, IList<object> items, bool isExpanded)
        {
            Key = key;
            Items = items;
            IsExpanded = isExpanded;
        }

        public object Key { get; }

        public IList<object> Items { get; }

        public int Count => Items.Count;

        public bool IsExpanded { get; internal set; }
    }

    /// <summary>The list's grouping settings; a change regroups the list that owns it.</summary>
    public class DataSource
    {
        public DataSource()
        {
            GroupDescriptors = new ObservableCollection<GroupDescriptor>();
            GroupDescriptors.CollectionChanged += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; }

        /// <summary>Raised when the grouping changes.</summary>
        public event EventHandler Changed;

        /// <summary>Groups the items by the first descriptor, groups in the order of their first item.</summary>
        public List<GroupResult> Group(IEnumerable items, ICollection<object> collapsedKeys)
        {
            var result = new List<GroupResult>();
            if (GroupDescriptors.Count == 0)
            {
                return result;
            }
            var descriptor = GroupDescriptors[0];
            var byKey = new Dictionary<object, GroupResult>();
            GroupResult nullGroup = null;
            foreach (var item in items)
            {
                var key = descriptor.GetKey(item);
                GroupResult group;
                if (key == null)
                {
                    group = nullGroup;
                }
                else
                {
                    byKey.TryGetValue(key, out group);
                }
                if (group == null)
                {
                    group = new GroupResult(key, new List<object>(), !collapsedKeys.Contains(key ?? string.Empty));
                    if (key == null)
                    {
                        nullGroup = group;
                    }
                    else
                    {
                        byKey[key] = group;
                    }
                    result.Add(group);
                }
                group.Items.Add(item);
            }
            return result;
        }
    }
}
