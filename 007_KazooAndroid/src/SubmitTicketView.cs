/*
 * Holds the value converters and views for the ticket request screen. The converters turn the view
 * model's submit state, the ticket type and per-field validity flags into localized button text,
 * labels, hints, error messages and visibility. RequestTicketView is the hosting activity. On
 * first creation it places a RequestTicketFragmentView in its content frame that shares the
 * activity's view model. SubmitTicketView caps each text field at the maximum length the view
 * model gives.
 */
using MvvmCross.Binding.Attributes;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.Views;
using Android.Widget;
using Android.App;
using Application = Android.App.Application;
using Android.Content;
using Android.Graphics;
using Android.OS;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform.Converters;
using MvvmCross.Droid.Views;
using System;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Runtime;
using Android.InputMethodServices;
using Exception = System.Exception;

namespace KazooAndroid
{
    /// <summary>
    /// Only SubmitFailed turns the button into a retry. Every other state, including Submitting,
    /// shows the request text.
    /// </summary>
    public class SubmitTextValueConverter : MvxValueConverter<SubmitTicketViewModel.ESubmitTicketState, string>
    {
        protected override string Convert(SubmitTicketViewModel.ESubmitTicketState value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == SubmitTicketViewModel.ESubmitTicketState.SubmitFailed)
            {
                return Application.Context.GetString (Resource.String.retry);
            }

            return Application.Context.GetString (Resource.String.request);
        }

    }
    
    /// <summary>
    /// eProblem gets the apology for a failed request, and every other ticket type gets the prompt
    /// to send a diagnostic.
    /// </summary>
    public class SummaryLabelValueConverter : MvxValueConverter<Peldevio.Ticketing.ETicketType, string>
    {
        protected override string Convert(Peldevio.Ticketing.ETicketType value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = Resource.String.oh_no_something_went_wrong_please_send_a_diagnostic;
            if (value ==  Peldevio.Ticketing.ETicketType.eProblem)
            {
                resource = Resource.String.sorry_there_was_a_problem_with_your_request_ticket;
            }
                
            return Application.Context.GetString (resource);
        }
    }

    /// <summary>
    /// Hint for the comments field: the problem description prompt for eProblem, and the plain
    /// comments label for any other type.
    /// </summary>
    public class CommentsHintValueConverter : MvxValueConverter<Peldevio.Ticketing.ETicketType, string>
    {
        protected override string Convert(Peldevio.Ticketing.ETicketType value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = Resource.String.comments;
            if (value ==  Peldevio.Ticketing.ETicketType.eProblem)
            {
                resource = Resource.String.describe_your_problem;
            }
                
            return Application.Context.GetString (resource);
        }
    }

    /// <summary>
    /// The progress indicator shows only while the state is Submitting. In every other state it is
    /// collapsed, taking no layout space.
    /// </summary>
    public class SubmitProgressVisibilityValueConverter : MvvmCross.Plugins.Visibility.MvxBaseVisibilityValueConverter<SubmitTicketViewModel.ESubmitTicketState>
    {
        protected override MvvmCross.Platform.UI.MvxVisibility Convert(SubmitTicketViewModel.ESubmitTicketState value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == SubmitTicketViewModel.ESubmitTicketState.Submitting)
            {
                return MvvmCross.Platform.UI.MvxVisibility.Visible;
            }

            return MvvmCross.Platform.UI.MvxVisibility.Collapsed;
        }
    }
    
    /// <summary>
    /// Mirrors the progress converter: the error shows only for SubmitFailed, so the two are never
    /// visible together for the same state.
    /// </summary>
    public class SubmitErrorVisibilityValueConverter : MvvmCross.Plugins.Visibility.MvxBaseVisibilityValueConverter<SubmitTicketViewModel.ESubmitTicketState>
    {
        protected override MvvmCross.Platform.UI.MvxVisibility Convert(SubmitTicketViewModel.ESubmitTicketState value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == SubmitTicketViewModel.ESubmitTicketState.SubmitFailed)
            {
                return MvvmCross.Platform.UI.MvxVisibility.Visible;
            }

            return MvvmCross.Platform.UI.MvxVisibility.Collapsed;
        }
    }

    /// <summary>
    /// True yields null, so there is no message. False yields the prompt to enter a first name.
    /// </summary>
    public class ForenameErrorValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = Resource.String.please_enter_your_first_name;
            
            return value ? null : Application.Context.GetString (resource);
        }
    }
    
    /// <summary>
    /// Same rule as the first-name converter: null for true, the last-name prompt for false.
    /// </summary>
    public class SurnameErrorValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = Resource.String.please_enter_your_last_name;
            
            return value ? null : Application.Context.GetString (resource);
        }
    }

    /// <summary>
    /// Null for true, and the email address prompt for false.
    /// </summary>
    public class EmailErrorValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = Resource.String.please_enter_your_email_address;
            
            return value ? null : Application.Context.GetString (resource);
        }
    }
    
    public class CommentsErrorValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter parameter must be a boxed ETicketType. eProblem picks the problem
            // description prompt and any other type the comments text, and that text is returned
            // only when the flag is false.
            var resource = (Peldevio.Ticketing.ETicketType)parameter == Peldevio.Ticketing.ETicketType.eProblem ? Resource.String.describe_your_problem : Resource.String.comments;
            
            return value ? null : Application.Context.GetString (resource);
        }
    }

    [Register("uk.co.peldevio.kazoo.SubmitTicketView")]
    [MvxFragment(typeof(RequestTicketViewModel), Resource.Id.content_frame, addToBackStack:false)]
    public class SubmitTicketView : SuspendableFragment
    {
        /// <summary>
        /// Null when the view model is of another type.
        /// </summary>
        private SubmitTicketViewModel SubmitTicketViewModel => this.ViewModel as SubmitTicketViewModel;

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.SubmitTicketView, null);

            // Each field gets a length filter taken from the view model, so SubmitTicketViewModel
            // must be non-null here. If ForenameMaxLength were 40, a 41st character typed or
            // pasted would be cut off.
            view.FindViewById<EditText>(Resource.Id.NameForename).SetFilters(new IInputFilter[] { new InputFilterLengthFilter((int)SubmitTicketViewModel.ForenameMaxLength) });
            view.FindViewById<EditText>(Resource.Id.NameSurname).SetFilters(new IInputFilter[] { new InputFilterLengthFilter((int)SubmitTicketViewModel.SurnameMaxLength) });
            view.FindViewById<EditText>(Resource.Id.NameEmail).SetFilters(new IInputFilter[] { new InputFilterLengthFilter((int)SubmitTicketViewModel.EmailMaxLength) });
            view.FindViewById<EditText>(Resource.Id.NameComments).SetFilters(new IInputFilter[] { new InputFilterLengthFilter((int)SubmitTicketViewModel.CommentsMaxLength) });

            return view;
        }
    }
    
    /// <summary>
    /// Activity that hosts the ticket request flow below a toolbar, using the RequestTicketActivity
    /// layout.
    /// </summary>
    [Android.App.Activity(Name = "uk.co.peldevio.kazoo.RequestTicketActivity", Label = "@string/action_request_ticket", Icon = "@drawable/Icon")]
    public class RequestTicketView : SuspendableChildFragmentActivity
    {
        protected override void OnCreate(global::Android.OS.Bundle bundle)
        {
            OnCreateWithToolBar(bundle, Resource.Layout.RequestTicketActivity);

            // On recreation the fragment manager has already restored the fragment in
            // content_frame. Adding one only when the frame is empty avoids stacking a second
            // copy.
            if (SupportFragmentManager.FindFragmentById(Resource.Id.content_frame) == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                // The fragment is handed this activity's ViewModel reference, so both work on the
                // same instance.
                transaction.Replace(Resource.Id.content_frame, new RequestTicketFragmentView{ViewModel=this.ViewModel}, "RequestTicketFragmentView");
                transaction.Commit();

                // Runs the commit at once, so the fragment is in place before OnCreate returns.
                SupportFragmentManager.ExecutePendingTransactions();
            }
        }

        /// <summary>
        /// Overridden with an empty body, so no base class handling runs when the view model is
        /// suspended.
        /// </summary>
        protected override void OnSuspendViewModel()
        {
        }

        /// <summary>
        /// Likewise empty, so resuming the view model does nothing in this activity.
        /// </summary>
        protected override void OnResumeViewModel()
        {
        }

        public override void OnBackPressed()
        {
            // With exactly two back stack entries the activity is finished, and base.OnBackPressed
            // still runs afterwards. With any other count, only the base handling runs.
            if (this.SupportFragmentManager.BackStackEntryCount == 2)
            {
                Finish();
            }
            base.OnBackPressed();
        }

        protected override void OnClose()
        {
            // Close requests take the same route as the back key, including the finish rule for
            // two entries.
            OnBackPressed();
        }
    }
    
    /// <summary>
    /// Fragment that inflates the request ticket layout with bindings against the view model that
    /// RequestTicketView assigns to it.
    /// </summary>
    class RequestTicketFragmentView : SuspendableFragment
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.RequestTicketView, null);
        }
    }
}
