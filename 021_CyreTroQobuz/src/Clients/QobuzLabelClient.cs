/*
 * Fetches the record label list by passing requestFactory.GetRecordLabels and a selector for the
 * response's RecordLabels page to the inherited GetSnapshot.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Clients
{
    public class QobuzLabelClient : QobuzClient
    {
        public QobuzLabelClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {
        }

        public Task<ISnapshot<IRecordLabel>> ListRecordLabels(CancellationToken cancellationToken)
        {
            return GetSnapshot<RecordLabelResponse, RecordLabel, IRecordLabel>(
                requestFactory.GetRecordLabels,
                response => response.RecordLabels,
                cancellationToken);
        }
    }
}
