/*
 * Modal that shows a registration page at the URL given to Init. Closing reports "remind me later"
 * to the registration model unless the finished command ran since the last Init, then closes the
 * modal. Each command property returns a new command on every read.
 */
namespace Kazoo.Core
{
    using System.Windows.Input;

    using Kazoo.Core.ViewModels.Types;

    using MvvmCross.Core.ViewModels;

    public class RegisterNotificationViewModel : SuspendableMvxViewModel, IModalViewModel 
    {
        private IModel iModel;
        private bool iFinished;

        public RegisterNotificationViewModel(IModel aModel)
        {
            this.iModel = aModel;
        }

        public void Init(string url)
        {
            // The flag is reset so that a reused instance again defers registration on close.
            this.iFinished = false;
            this.Url = url;
        }

        public ICommand CommandClose
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        if (!this.iFinished)
                        {
                            this.iModel.Registration.RemindMeLater();
                        }

                        this.Close(this);
                    });
            }
        }

        public ICommand CommandIsFinished
        {
            get
            {
                return new MvxCommand(()
                 =>
                 {
                     this.iFinished = true;
                 });
            }
        }

        public string Url { get; private set; }
    }
}
