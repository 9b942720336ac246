/*
 * Lets a caller add a batch of items to a bound collection with one set of change notices rather
 * than one per item. The file also declares two print setting enums.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace FacebookLivePrinter.Models
{
    /// <summary>An ObservableCollection that adds many items with one Reset notice.</summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public RangeObservableCollection() { }
        public RangeObservableCollection(IEnumerable<T> items) : base(items) { }

        public void AddRange(IEnumerable<T> items)
        {
            // Writing straight into Items skips InsertItem, so no per-item notice is raised. The
            // notices for Count and the indexer are raised by hand afterwards.
            foreach (var item in items) Items.Add(item);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            // Reset makes bound lists reload the whole collection. The notices are raised even
            // when items is empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public enum CSizeInChu { Small = 0, BinhThuong = 1, BigOne = 4 }

    public enum CCanhLe { Left = 0, Center = 1, Right = 2 }
}
