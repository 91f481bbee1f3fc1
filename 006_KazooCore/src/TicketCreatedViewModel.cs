/*
 * Confirms a created ticket. Init receives the ticket type and id that SubmitTicketViewModel
 * passes on success, the view reads them back, and CommandDone closes the screen.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using Peldevio.Ticketing;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Kazoo.Core
{
    public class TicketCreatedViewModel : SuspendableMvxViewModel
    {
        readonly IModel iModel;
        ETicketType iTicketType;
        string iTicketId;

        public TicketCreatedViewModel(IModel aModel)
        {
            iModel = aModel;
        }

        /// <summary>
        /// Parameter names must match the anonymous object built by the submitting view model,
        /// since MvvmCross maps values by name.
        /// </summary>
        public void Init(ETicketType aTicketType, string aTicketId)
        {
            iTicketType = aTicketType;
            iTicketId = aTicketId;
        }

        public string TicketId
        {
            get { return iTicketId; }
        }

        public ETicketType TicketType
        {
            get { return iTicketType; }
        }

        public ICommand CommandDone
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Close(this);
                });
            }
        }
    }
}
