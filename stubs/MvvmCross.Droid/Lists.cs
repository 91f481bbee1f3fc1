// Stand-in for MvvmCross.Binding.Droid.Views and .Support.V7.RecyclerView (MvvmCross 5): the adapter that
// shows an ItemsSource through an item template whose views bind to each item, and the list, grid and
// recycler views that carry it.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

namespace MvvmCross.Binding.Droid.Views
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    public static class MvxAttributeHelpers
    {
        /// <summary>The layout a view's MvxItemTemplate attribute ("@layout/name") names, or 0.</summary>
        public static int ReadListItemTemplateId(Context aContext, IAttributeSet aAttrs) => ReadTemplateId(aAttrs, "MvxItemTemplate");

        public static int ReadDropDownListItemTemplateId(Context aContext, IAttributeSet aAttrs) => ReadTemplateId(aAttrs, "MvxDropDownItemTemplate");

        private static int ReadTemplateId(IAttributeSet aAttrs, string aName)
        {
            var value = aAttrs?.GetAttributeValue(null, aName);
            return value == null ? 0 : ResourceIdManager.IdOf(value);
        }
    }

    public interface IMvxListItemView
    {
        int TemplateId { get; }
        View Content { get; }
        object DataContext { get; set; }
    }

    /// <summary>An item's view: its template inflated with its views bound to the item.</summary>
    public class MvxListItemView : FrameLayout, IMvxListItemView, IMvxBindingContextOwner
    {
        public MvxListItemView(Context aContext, IMvxLayoutInflaterHolder aLayoutInflaterHolder, object aDataContext, ViewGroup aParent, int aTemplateId)
            : base(aContext)
        {
            TemplateId = aTemplateId;
            var context = new MvxAndroidBindingContext(aContext, aLayoutInflaterHolder, aDataContext);
            BindingContext = context;
            Content = context.BindingInflate(aTemplateId, this, false);
            AddView(Content);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public int TemplateId { get; }
        public View Content { get; }

        public virtual object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }

    public interface IMvxAdapter : IListAdapter, ISpinnerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        int DropDownItemTemplateId { get; set; }
        object GetRawItem(int aPosition);
        int GetPosition(object aItem);
    }

    /// <summary>Shows an ItemsSource: a bound item view per item, refreshed when the source's collection changes.</summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private IEnumerable iItemsSource;

        public MvxAdapter(Context aContext) : this(aContext, MvxAndroidBindingContextHelpers.Current())
        {
        }

        public MvxAdapter(Context aContext, IMvxAndroidBindingContext aBindingContext)
        {
            Context = aContext;
            BindingContext = aBindingContext ?? new MvxAndroidBindingContext(aContext, null);
        }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }
        public int DropDownItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get => iItemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable aValue)
        {
            if (iItemsSource is INotifyCollectionChanged old)
            {
                old.CollectionChanged -= CollectionChanged;
            }
            iItemsSource = aValue;
            if (iItemsSource is INotifyCollectionChanged changing)
            {
                changing.CollectionChanged += CollectionChanged;
            }
            NotifyDataSetChanged();
        }

        private void CollectionChanged(object aSender, NotifyCollectionChangedEventArgs aArgs) => NotifyDataSetChanged();

        // as MvvmCross reads an ItemsSource: a list by its Count and indexer (a virtual list reads an item
        // not yet fetched as null, and raises CollectionChanged when it comes), another source by enumerating
        public override int Count => iItemsSource is ICollection collection ? collection.Count : iItemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetRawItem(int aPosition) => iItemsSource is IList list
            ? (aPosition >= 0 && aPosition < list.Count ? list[aPosition] : null)
            : iItemsSource?.Cast<object>().ElementAtOrDefault(aPosition);

        public virtual int GetPosition(object aItem) => iItemsSource is IList list ? list.IndexOf(aItem) : iItemsSource?.Cast<object>().ToList().IndexOf(aItem) ?? -1;
        public override Java.Lang.Object GetItem(int aPosition) => new Java.Lang.Boxed(GetRawItem(aPosition));
        public override long GetItemId(int aPosition) => aPosition;

        public override View GetView(int aPosition, View aConvertView, ViewGroup aParent) =>
            GetBindableView(aConvertView, GetRawItem(aPosition), aParent, ItemTemplateId);

        public override View GetDropDownView(int aPosition, View aConvertView, ViewGroup aParent) =>
            GetBindableView(aConvertView, GetRawItem(aPosition), aParent, DropDownItemTemplateId == 0 ? ItemTemplateId : DropDownItemTemplateId);

        /// <summary>Reuses the convert view when it shows the same template, else makes a new item view.</summary>
        protected virtual View GetBindableView(View aConvertView, object aDataContext, ViewGroup aParent, int aTemplateId)
        {
            if (aConvertView is IMvxListItemView reused && reused.TemplateId == aTemplateId)
            {
                reused.DataContext = aDataContext;
                return aConvertView;
            }
            return CreateBindableView(aDataContext, aParent, aTemplateId) as View;
        }

        protected virtual IMvxListItemView CreateBindableView(object aDataContext, ViewGroup aParent, int aTemplateId) =>
            new MvxListItemView(Context, BindingContext.LayoutInflaterHolder, aDataContext, aParent, aTemplateId);
    }

    /// <summary>A list of an MvxAdapter's items; ItemClick runs its command with the tapped item.</summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, new MvxAdapter(aContext))
        {
        }

        public MvxListView(Context aContext, IAttributeSet aAttrs, IMvxAdapter aAdapter) : base(aContext, aAttrs)
        {
            if (aAdapter != null)
            {
                aAdapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(aContext, aAttrs);
                Adapter = aAdapter;
            }
            base.ItemClick += (s, e) => Execute(ItemClick, e.Position);
            base.ItemLongClick += (s, e) => Execute(ItemLongClick, e.Position);
        }

        /// <summary>A new adapter takes over the items and item template of the one it replaces.</summary>
        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter ?? (base.Adapter as HeaderViewListAdapter)?.WrappedAdapter as IMvxAdapter;
            set => base.Adapter = MvxAdapterViewHelpers.TakeOver(Adapter, value);
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set => Adapter.ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }
        public new ICommand ItemLongClick { get; set; }

        private void Execute(ICommand aCommand, int aPosition) =>
            MvxAdapterViewHelpers.Execute(aCommand, base.Adapter?.GetItem(aPosition) is Java.Lang.Boxed boxed ? boxed.Value : null);
    }

    /// <summary>A grid of an MvxAdapter's items; ItemClick runs its command with the tapped item.</summary>
    public class MvxGridView : GridView
    {
        public MvxGridView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, new MvxAdapter(aContext))
        {
        }

        public MvxGridView(Context aContext, IAttributeSet aAttrs, IMvxAdapter aAdapter) : base(aContext, aAttrs)
        {
            if (aAdapter != null)
            {
                aAdapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(aContext, aAttrs);
                Adapter = aAdapter;
            }
            base.ItemClick += (s, e) => MvxAdapterViewHelpers.Execute(ItemClick, Adapter?.GetRawItem(e.Position));
        }

        /// <summary>A new adapter takes over the items and item template of the one it replaces.</summary>
        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set => base.Adapter = MvxAdapterViewHelpers.TakeOver(Adapter, value);
        }

        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter?.ItemTemplateId ?? 0;
            set => Adapter.ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }
    }

    /// <summary>What the list and grid views share: a new adapter takes over the items and item template of the one it replaces, and a tap runs a command with the item.</summary>
    internal static class MvxAdapterViewHelpers
    {
        public static IMvxAdapter TakeOver(IMvxAdapter aExisting, IMvxAdapter aValue)
        {
            if (aExisting != null && aValue != null && aExisting != aValue)
            {
                aValue.ItemsSource = aExisting.ItemsSource;
                aValue.ItemTemplateId = aExisting.ItemTemplateId;
            }
            return aValue;
        }

        public static void Execute(ICommand aCommand, object aItem)
        {
            if (aCommand?.CanExecute(aItem) == true)
            {
                aCommand.Execute(aItem);
            }
        }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    /// <summary>A recycler view of an ItemsSource through an item template.</summary>
    public class MvxRecyclerView : Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
        {
            ItemTemplateId = MvvmCross.Binding.Droid.Views.MvxAttributeHelpers.ReadListItemTemplateId(aContext, aAttrs);
        }

        public IEnumerable ItemsSource { get; set; }
        public int ItemTemplateId { get; set; }
        public ICommand ItemClick { get; set; }
    }
}
