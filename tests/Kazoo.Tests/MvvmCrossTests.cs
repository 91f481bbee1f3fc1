/*
 * Checks the MvvmCross features the core relies on: IoC resolution through constructors, and
 * ShowViewModel passing an anonymous object whose property names match Init's parameters. It also
 * covers messenger subscriptions that end when their token is disposed, and MvxCommand's
 * CanExecute gating. Model, IScreen, Screen and TicketScreen exist only as registration and
 * navigation targets. Dispatcher records each view model it is asked to show after loading it with
 * the default loader, which constructs it, calls Init and then Start. Registrations made through
 * the static Mvx outlive each test, which is why the tests share one collection.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Peldevio.Ticketing;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The MvvmCross stand-in (stubs/MvvmCross) as the core uses it: IoC, navigation with Init
    /// parameters, the messenger and commands. Mvx is app-wide, so these run in one class.
    /// </summary>
    [Collection("Mvx")]
    public class MvvmCrossTests
    {
        [Fact]
        public void IocBuildsARegisteredTypeThroughItsConstructor()
        {
            var model = new Model();
            // As a singleton, this instance fills Screen's Model constructor parameter when Screen
            // is resolved, hence the Same assertion.
            Mvx.RegisterSingleton(model);
            // Unlike the singleton, a registered type is built anew on every Resolve, which the
            // NotSame assertion relies on.
            Mvx.RegisterType<IScreen, Screen>();

            var screen = (Screen)Mvx.Resolve<IScreen>();

            Assert.Same(model, screen.Model);
            Assert.NotSame(screen, Mvx.Resolve<IScreen>());
        }

        [Fact]
        public void ShownViewModelGetsInitWithTheParameterObjectsValues()
        {
            var dispatcher = new Dispatcher();
            // Screen's ShowViewModel goes through the registered IMvxViewDispatcher.
            // TicketScreen's constructor also needs the Model registration below.
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton(new Model());

            // Screen's own Model may be null here; only the navigation request it sends matters.
            new Screen(null).Show(ETicketType.eEnhancement, "42");

            var shown = Assert.IsType<TicketScreen>(Assert.Single(dispatcher.Shown));
            Assert.Equal(ETicketType.eEnhancement, shown.Type);
            Assert.Equal("42", shown.Id);
            Assert.True(shown.Started);
        }

        [Fact]
        public void SubscriberGetsPublishedMessagesUntilItsTokenIsDisposed()
        {
            IMvxMessenger messenger = new MvxMessengerHub();
            var received = new List<string>();
            var token = messenger.Subscribe<Message>(m => received.Add(m.Text));

            messenger.Publish(new Message(this, "one"));
            token.Dispose();
            messenger.Publish(new Message(this, "two"));

            Assert.Equal(new[] { "one" }, received);
        }

        [Fact]
        public void CommandCanExecuteFollowsRaiseCanExecuteChanged()
        {
            bool allowed = false;
            int runs = 0;
            var command = new MvxCommand(() => runs++, () => allowed);
            var seen = new List<bool>();
            // The handler reads CanExecute when the event fires. It fires only on
            // RaiseCanExecuteChanged, and by then allowed is true, so seen holds one true.
            command.CanExecuteChanged += (s, e) => seen.Add(command.CanExecute(null));

            // This Execute runs while allowed is false, so CanExecute blocks it; only the second
            // Execute increments runs.
            command.Execute(null);
            allowed = true;
            command.RaiseCanExecuteChanged();
            command.Execute(null);

            Assert.Equal(new[] { true }, seen);
            Assert.Equal(1, runs);
        }

        public class Model
        {
        }

        public interface IScreen
        {
        }

        public class Screen : MvxViewModel, IScreen
        {
            public Screen(Model aModel)
            {
                Model = aModel;
            }

            public Model Model { get; }

            public void Show(ETicketType aType, string aId)
            {
                // Values reach Init by matching these property names, aTicketType and aTicketId,
                // to its parameter names. Renaming either side leaves Init with default values.
                ShowViewModel<TicketScreen>(new { aTicketType = aType, aTicketId = aId });
            }
        }

        public class TicketScreen : MvxViewModel
        {
            /// <summary>
            /// The Model parameter is unused, but it makes the loader fill the constructor from the
            /// IoC registrations.
            /// </summary>
            public TicketScreen(Model aModel)
            {
            }

            public ETicketType Type { get; private set; }
            public string Id { get; private set; }
            public bool Started { get; private set; }

            public void Init(ETicketType aTicketType, string aTicketId)
            {
                Type = aTicketType;
                Id = aTicketId;
            }

            /// <summary>
            /// The loader calls Start after Init, so Started shows that the whole load path ran.
            /// </summary>
            public override void Start()
            {
                Started = true;
            }
        }

        private class Message : MvxMessage
        {
            public Message(object aSender, string aText) : base(aSender)
            {
                Text = aText;
            }

            public string Text { get; }
        }

        /// <summary>A presenter that loads each requested view model with the default loader.</summary>
        private class Dispatcher : IMvxViewDispatcher
        {
            public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();

            public bool ShowViewModel(MvxViewModelRequest aRequest)
            {
                // The null is the saved state: none is passed, so the loader builds a fresh view
                // model from the request.
                Shown.Add(new MvxDefaultViewModelLoader().LoadViewModel(aRequest, null));
                return true;
            }

            public bool Close(IMvxViewModel aViewModel)
            {
                // Returns false when the view model was never shown.
                return Shown.Remove(aViewModel);
            }
        }
    }
}
