/*
 * Click handler for the pin list. A row that already holds an IMediaPreset asks for confirmation
 * in an alert dialog before it is replaced, while any other row is selected at once. Both paths
 * run CommandPinSelect with the clicked list position, cast to uint. The dialog's title, message
 * and button texts come from the view model.
 */
using KazooAndroid;
using Android.App;
using Android.Views;
using Java.Lang;
using Android.Widget;
using CyreTro.Os.App;
using Kazoo.Core.Common.ViewModels.Actions;

namespace KazooAndroid
{
    class PinsSelectionOnClickListener : Object, AdapterView.IOnItemClickListener
    {
        private readonly IPinsSelectionViewModel pinsViewModel;
        private readonly PinsSelectionListViewAdapter adapter;

        public PinsSelectionOnClickListener(IPinsSelectionViewModel pinsViewModel, PinsSelectionListViewAdapter adapter)
        {
            this.pinsViewModel = pinsViewModel;
            this.adapter = adapter;
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            if (adapter.GetRawItem(position) is IMediaPreset)
            {
                new AlertDialog.Builder(view.Context)
                    .SetTitle(pinsViewModel.GetReplaceDialogTitle())
                    .SetMessage(pinsViewModel.GetReplaceDialogText((IMediaPreset)adapter.GetRawItem(position)))
                    .SetIcon(Android.Resource.Drawable.IcDialogAlert)
                    .SetPositiveButton(pinsViewModel.GetReplaceDialogOptionText(), (s, e) => pinsViewModel.CommandPinSelect.Execute((uint)position))
                    .SetNegativeButton(pinsViewModel.GetCancelDialogOptionText(), (s, e) => { })
                    .Show();
            }
            else
            {
                pinsViewModel.CommandPinSelect.Execute((uint)position);
            }
        }
    }
}
