/*
 * Everything is set up in the constructor: the header layout id is read from the XML attributes,
 * the header is inflated once through the current binding context, and the item adapter is wrapped
 * and set. Nothing changes the header afterwards.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// List whose first row is the layout named by its layout_header attribute, bound to the list's
    /// binding context; the items follow it through an MvxHeaderAdapter.
    /// </summary>
    [Register("MvxListViewWithHeader")]
    public class MvxListViewWithHeader : MvxListView
    {
        public MvxListViewWithHeader(Context aContext, IAttributeSet aAttrs)
            : base(aContext, aAttrs, null)
        {
            int headerId;
            using (var attributes = aContext.ObtainStyledAttributes(aAttrs, KazooAndroid.Resource.Styleable.GridView))
            {
                // Read from the GridView styleable; -1 means the attribute is absent.
                headerId = attributes.GetResourceId(KazooAndroid.Resource.Styleable.GridView_layout_header, -1);
            }
            var headers = new List<FixedViewInfo>();
            // With no header attribute the header list stays empty and HeaderView stays null.
            if (headerId != -1)
            {
                HeaderView = MvxAndroidBindingContextHelpers.Current().BindingInflate(headerId, null);
                headers.Add(new FixedViewInfo(this) { View = HeaderView, IsSelectable = true });
            }
            // The item template comes from the same XML attributes.
            var adapter = new MvxAdapter(aContext) { ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(aContext, aAttrs) };
            Adapter = new MvxHeaderAdapter(headers, adapter);
        }

        public View HeaderView { get; }
    }
}
