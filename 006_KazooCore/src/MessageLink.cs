/*
 * Messenger message that carries one term string, set at construction and read-only afterwards.
 */
using MvvmCross.Plugins.Messenger;

namespace Kazoo.Core
{
    public class MessageLink : MvxMessage
    {
        public MessageLink(object aSender, string aTerm)
            : base(aSender)
        {
            Term = aTerm;
        }

        public string Term
        {
            get;
            private set;
        }
    }
}
