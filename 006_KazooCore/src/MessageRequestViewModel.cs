/*
 * Messenger message that carries a System.Type for a view model, set once in the constructor.
 * Subscribers receive the type, not an instance.
 */
using System;
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageRequestViewModel : MvxMessage
    {
        public MessageRequestViewModel(object sender, Type aViewModel)
            : base(sender)
        {
            ViewModel = aViewModel;
        }

        public Type ViewModel
        {
            get;
            private set;
        }
    }
}
