/*
 * Two MvvmCross adapters for drawer tiles pick a layout for each item by its runtime type, with
 * one template for preset tiles and one for browsable tiles. DrawerGridAdapter uses the tile
 * layouts and DrawerAdapter the horizontal variants; otherwise they behave the same.
 * GetItemViewType and ViewTypeCount give the list two pools of recycled rows, so a recycled view
 * passed to GetBindableView was built from the same layout as the item being bound.
 */
using Android.Content;
using Android.Views;

using static Kazoo.Core.KazooViewModel;

using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

using System;

namespace KazooAndroid.Controls
{
    public class DrawerGridAdapter : MvxAdapter
    {
        public DrawerGridAdapter(Context aContext, IMvxAndroidBindingContext aBindingContext) : base(aContext, aBindingContext)
        {
        }

        /// <summary>
        /// Browsable tiles map to type 0 and presets to 1. Any other item also falls back to 0, so
        /// every result stays within the two types declared below.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            object item = GetRawItem(position);
            if (item is BrowsableTileItem)
            {
                return 0;
            }
            if (item is PresetTileItem)
            {
                return 1;
            }

            return 0;
        }

        public override int ViewTypeCount
        {
            get { return 2; }
        }

        /// <summary>
        /// The templateId passed in is not used; the layout is chosen only from the item's type.
        /// </summary>
        protected override View GetBindableView(View convertView, Object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is PresetTileItem)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.tile_preset);
            }

            if (dataContext is BrowsableTileItem)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.tile_browse);
            }
      
            // Items that are neither presets nor browsable tiles produce null here.
            return null;
        }
    }

    public class DrawerAdapter : MvxAdapter
    {
        public DrawerAdapter(Context aContext, IMvxAndroidBindingContext aBindingContext) : base(aContext, aBindingContext)
        {
        }

        public override int GetItemViewType(int position)
        {
            object item = GetRawItem(position);
            if (item is BrowsableTileItem)
            {
                return 0;
            }
            if (item is PresetTileItem)
            {
                return 1;
            }

            return 0;
        }

        public override int ViewTypeCount
        {
            get { return 2; }
        }

        protected override View GetBindableView(View convertView, Object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is PresetTileItem)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.tile_preset_horizontal);
            }

            if (dataContext is BrowsableTileItem)
            {
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.tile_browse_horizontal);
            }

            return null;
        }
    }
}
