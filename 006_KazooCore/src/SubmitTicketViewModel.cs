/*
 * Drives a support-ticket form. Forename, surname and email are seeded from and written back to
 * the model's settings, each field edit revalidates all four fields and recomputes State, and
 * CommandSubmitTicket sends the trimmed comments and the ticket type to the model's ticket
 * factory. On success it asks each device in the current room's groups marked Debug to upload its
 * log tagged with the new ticket id, then navigates to TicketCreatedViewModel; on failure it
 * publishes an error notification. Watchers on feed overrides, on the room and on that room's
 * groups keep the log endpoint and group list current until Dispose.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using Peldevio.Ticketing;
using Peldevio.Ticketing.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;

namespace Kazoo.Core
{
    public class SubmitTicketViewModel : SuspendableMvxViewModel, IDisposable
    {
        /// <summary>
        /// Gates the submission callback so it does not update state or navigate after this view
        /// model has been disposed.
        /// </summary>
        readonly DisposeHandler iDisposeHandler;
        readonly IDisposable iRoomWatcher;
        readonly IModel iModel;

        IDisposable iGroupWatcher;
        /// <summary>
        /// Latest group list for the current room, replaced by the group watcher and read by
        /// SendDeviceLog; it starts empty, so a submit before any group update sends no logs.
        /// </summary>
        IEnumerable<ITopologyGroup> iGroups;
        ETicketType iTicketType;

        string iComments;
        bool iCommentsValid;
        string iForename;
        bool iForenameValid;
        string iSurname;
        bool iSurnameValid;
        string iEmail;
        bool iEmailValid;
        /// <summary>
        /// True from the moment a submission starts until its callback runs; while set, UpdateState
        /// reports Submitting.
        /// </summary>
        bool iPendingRequest;
        /// <summary>
        /// Result of the last submission; every field setter clears it, so an old success or
        /// failure stops showing once the user edits.
        /// </summary>
        ITicketSubmission iTicketResult;
        ESubmitTicketState iState;
        /// <summary>
        /// Created lazily and kept, so UpdateState can raise CanExecuteChanged on the same instance
        /// the view is bound to.
        /// </summary>
        MvxCommand iCommandSubmitTicket;

        const string kEmailRegex = ".+@.+\\..+";
        const uint kMaxCommentsLength = 512;
        const uint kMaxEmailLength = 256;
        const uint kMaxForenameLength = 64;
        const uint kMaxSurnameLength = 64;

        /// <summary>
        /// Log upload target, refreshed from feed overrides by endpointsWatcher and sent to devices
        /// in SendDeviceLog.
        /// </summary>
        string deviceSubmissionEndpoint;
        readonly IDisposable endpointsWatcher;
        /// <summary>
        /// Its token is handed to each debug proxy creation in SendDeviceLog; disposed in Dispose.
        /// </summary>
        readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        bool disposed = false;

        public SubmitTicketViewModel(IModel aModel)
        {
            this.endpointsWatcher = aModel.FeedOverrides.CreateWatcher(feed =>
            {
                this.deviceSubmissionEndpoint = feed.DeviceSubmissionEndpoint;
            });

            iDisposeHandler = new DisposeHandler();
            iModel = aModel;
            iGroups = new List<ITopologyGroup>();
            // On every room change the previous group watcher is released before the new room's
            // groups are watched, so only one group subscription is live at a time.
            iRoomWatcher = iModel.Room.CreateWatcher(r =>
            {
                if (iGroupWatcher != null)
                {
                    iGroupWatcher.Dispose();
                    iGroupWatcher = null;
                }
                if (r.Room != null)
                {
                    iGroupWatcher = r.Room.Groups.CreateWatcher(g =>
                    {
                        iGroups = g;
                    });
                }
            });
            // Fields start from the values saved in settings; comments always start empty.
            iEmail = iModel.Settings.Email;
            iForename = iModel.Settings.UserForename;
            iSurname = iModel.Settings.UserSurname;
            iComments = String.Empty;

            RaisePropertyChanged(() => Forename);
            RaisePropertyChanged(() => Surname);
            RaisePropertyChanged(() => Email);
            RaisePropertyChanged(() => Comments);
            RaisePropertyChanged(() => ForenameMaxLength);
            RaisePropertyChanged(() => SurnameMaxLength);
            RaisePropertyChanged(() => EmailMaxLength);
            RaisePropertyChanged(() => CommentsMaxLength);

            // Since Comments is empty here, ValidateComments fails and the initial State is always
            // Invalid.
            UpdateState();
        }

        /// <summary>
        /// MvvmCross calls this with the navigation parameter of the same name; it fixes the ticket
        /// type sent with the request.
        /// </summary>
        public void Init(ETicketType aTicketType)
        {
            iTicketType = aTicketType;
        }

        public ETicketType TicketType
        {
            get { return iTicketType; }
        }

        public string Forename
        {
            get
            {
                return iForename;
            }
            set
            {
                // Trimmed before comparing, so " Ann " and "Ann" count as the same value and only
                // trimmed text reaches settings.
                value = value?.Trim();
                bool lChanged = iForename != value;
                if (lChanged)
                {
                    iForename = value;
                    iModel.Settings.UserForename = value;
                    RaisePropertyChanged(() => Forename);
                }
                // The result reset and revalidation run even when the value is unchanged.
                iTicketResult = null;
                UpdateState();
            }
        }

        public bool ForenameValid
        {
            get { return iForenameValid; }
            set
            {
                iForenameValid = value;
                RaisePropertyChanged(() => ForenameValid);
            }
        }

        public uint ForenameMaxLength
        {
            get { return kMaxForenameLength; }
        }

        public string Surname
        {
            get
            {
                return iSurname;
            }
            set
            {
                value = value?.Trim();
                bool lChanged = iSurname != value;
                if (lChanged)
                {
                    iSurname = value;
                    iModel.Settings.UserSurname = value;
                    RaisePropertyChanged(() => Surname);
                }
                iTicketResult = null;
                UpdateState();
            }
        }

        public bool SurnameValid
        {
            get { return iSurnameValid; }
            set
            {
                iSurnameValid = value;
                RaisePropertyChanged(() => SurnameValid);
            }
        }

        public uint SurnameMaxLength
        {
            get { return kMaxSurnameLength; }
        }

        public string Email
        {
            get
            {
                return iEmail;
            }
            set
            {
                value = value?.Trim();
                bool lChanged = iEmail != value;
                if (lChanged)
                {
                    iEmail = value;
                    iModel.Settings.Email = value;
                    RaisePropertyChanged(() => Email);
                }
                iTicketResult = null;
                UpdateState();
            }
        }

        public bool EmailValid
        {
            get { return iEmailValid; }
            set
            {
                iEmailValid = value;
                RaisePropertyChanged(() => EmailValid);
            }
        }

        public uint EmailMaxLength
        {
            get { return kMaxEmailLength; }
        }

        public string Comments
        {
            get
            {
                return iComments;
            }
            set
            {
                // Unlike the name and email fields, comments are stored as typed and not written
                // to settings; trimming happens only when the request is built.
                bool lChanged = iComments != value;
                if (lChanged)
                {
                    iComments = value;
                    RaisePropertyChanged(() => Comments);
                }
                iTicketResult = null;
                UpdateState();
            }
        }

        public uint CommentsMaxLength
        {
            get { return kMaxCommentsLength; }
        }

        public bool CommentsValid
        {
            get { return iCommentsValid; }
            set
            {
                iCommentsValid = value;
                RaisePropertyChanged(() => CommentsValid);
            }
        }

        /// <summary>
        /// Empty until a submission returns; afterwards it is the result's message, whether the
        /// submission succeeded or failed.
        /// </summary>
        public string FailureMessage
        {
            get
            {
                if (iTicketResult == null)
                {
                    return String.Empty;
                }
                return iTicketResult.Message;
            }
        }

        public ESubmitTicketState State
        {
            get { return iState; }
        }

        /// <summary>
        /// Must run on the model's watchable thread. For each group whose attributes contain
        /// "Debug", creates a debug proxy on its device and sends a JSON payload holding the
        /// endpoint uri and the ticket id. Once the send task finishes, it schedules the proxy's
        /// disposal back on the watchable thread.
        /// </summary>
        void SendDeviceLog(string aTicketId)
        {
            iModel.WatchableThread.Assert();
            foreach (var g in iGroups)
            {
                if (g.Attributes.Contains("Debug"))
                {
                    g.Device.Create<IProxyDebug>(p =>
                    {
                        JsonObject lJson = new JsonObject();
                        lJson.Add("uri", deviceSubmissionEndpoint);
                        lJson.Add("id", new JsonString(aTicketId));

                        iModel.Log.With("data", lJson.Serialise()).With("udn", g.Device.Udn).Write("SendLog from DS");

                        p.SendLog(lJson.Serialise()).ContinueWith((t) =>
                        {
                            iModel.WatchableThread.Schedule(() =>
                            {
                                p.Dispose();
                            });
                        });
                    }, this.cancelTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Picks states in priority order: any invalid field gives Invalid even while a request is
        /// pending; otherwise pending gives Submitting, no result gives CanSubmit, and a result
        /// gives Submitted or SubmitFailed. For example, valid fields, no pending request and a
        /// failed result yield SubmitFailed, which CanSubmit accepts for a retry.
        /// </summary>
        void UpdateState()
        {
            if (!Validate())
            {
                iState = ESubmitTicketState.Invalid;
            }
            else
            {
                if (iPendingRequest)
                {
                    iState = ESubmitTicketState.Submitting;
                }
                else if (iTicketResult == null)
                {
                    iState = ESubmitTicketState.CanSubmit;
                }
                else
                {
                    iState = iTicketResult.Succeeded ?
                        ESubmitTicketState.Submitted : ESubmitTicketState.SubmitFailed;
                }
            }
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => FailureMessage);
            RaisePropertyChanged(() => CanSubmit);
            // Null until the view first reads CommandSubmitTicket; after that the command
            // re-queries CanSubmit.
            if (iCommandSubmitTicket != null)
            {
                iCommandSubmitTicket.RaiseCanExecuteChanged();
            }
        }

        bool Validate()
        {
            // Uses non-short-circuit & so every field validator runs and each Valid flag is
            // refreshed; with &&, an invalid email would leave the other flags stale.
            return
                ValidateEmail() &
                ValidateForename() &
                ValidateSurname() &
                ValidateComments();
        }

        bool ValidateEmail()
        {
            // Null or empty fails first, then length over 256, then the pattern; setting
            // EmailValid raises its change notification.
            EmailValid = !string.IsNullOrEmpty(Email) && Email.Length <= kMaxEmailLength &&
                Regex.IsMatch(Email, kEmailRegex, RegexOptions.IgnoreCase);
            return EmailValid;
        }

        bool ValidateForename()
        {
            ForenameValid = !string.IsNullOrEmpty(Forename) && Forename.Length <= kMaxForenameLength;
            return ForenameValid;
        }

        bool ValidateSurname()
        {
            SurnameValid = !string.IsNullOrEmpty(Surname) && Surname.Length <= kMaxSurnameLength;
            return SurnameValid;
        }

        bool ValidateComments()
        {
            // Checks the untrimmed text, so the length counts leading and trailing spaces.
            CommentsValid = !string.IsNullOrEmpty(Comments) && Comments.Length <= kMaxCommentsLength;
            return CommentsValid;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, releasing the feed and room watchers, the dispose handler, the current group
        /// watcher and the token source; calls with disposing false do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    endpointsWatcher.Dispose();
                    iDisposeHandler.Dispose();
                    iRoomWatcher.Dispose();
                    if (iGroupWatcher != null)
                    {
                        iGroupWatcher.Dispose();
                        iGroupWatcher = null;
                    }

                    cancelTokenSource.Dispose();
                }
            }
        }

        public bool CanSubmit
        {
            get
            {
                // SubmitFailed is included so a failed ticket can be retried without editing a
                // field.
                return (iState == ESubmitTicketState.CanSubmit ||
                        iState == ESubmitTicketState.SubmitFailed);
            }
        }

        public ICommand CommandSubmitTicket
        {
            get
            {
                if (iCommandSubmitTicket == null)
                {
                    iCommandSubmitTicket = new MvxCommand(() =>
                    {
                        Do.Assert(State == ESubmitTicketState.CanSubmit ||
                                  State == ESubmitTicketState.SubmitFailed);
                        Do.Assert(!iPendingRequest);
                        // Set before UpdateState so State becomes Submitting and CanSubmit false,
                        // which disables the command against a second submission while this one is
                        // in flight.
                        iPendingRequest = true;
                        iTicketResult = null;
                        UpdateState();
                        Do.Assert(!string.IsNullOrEmpty(iComments));
                        Do.Assert(State == ESubmitTicketState.Submitting);

                        // Only the comments and the ticket type go into the request; the callback
                        // receives the submission result.
                        iModel.TicketFactory.Create(
                            new TicketRequest
                            {
                                Comments = iComments.Trim(),
                                TicketType = iTicketType,
                            },
                        (ITicketSubmission result) =>
                        {
                            // The pending flag and the result are recorded even after disposal;
                            // only the state update, log upload and navigation are skipped then.
                            Do.Assert(iPendingRequest);
                            iPendingRequest = false;
                            iTicketResult = result;
                            iDisposeHandler.WhenNotDisposed(() =>
                            {
                                UpdateState();
                                if (result.Succeeded)
                                {
                                    SendDeviceLog(iTicketResult.TicketId);

                                    // The anonymous property names match the parameters of
                                    // TicketCreatedViewModel.Init, which MvvmCross binds by name.
                                    ShowViewModel<TicketCreatedViewModel>(
                                        new
                                        {
                                            aTicketType = iTicketType,
                                            aTicketId = result.TicketId
                                        });
                                }
                                else
                                {
                                    Mvx.Resolve<IMvxMessenger>().Publish<MessageNotification>(
                                        new MessageNotification(
                                            this,
                                            EMessageNotificationType.Error,
                                            EMessageNotification.SubmitTicketFailed,
                                            result.Message));
                                }
                            });
                        });
                    }, () => CanSubmit);
                }
                return iCommandSubmitTicket;
            }
        }

        /// <summary>
        /// Values UpdateState assigns to State; only CanSubmit and SubmitFailed allow submitting.
        /// </summary>
        public enum ESubmitTicketState
        {
            Invalid,
            CanSubmit,
            Submitting,
            SubmitFailed,
            Submitted
        };
    }
}
