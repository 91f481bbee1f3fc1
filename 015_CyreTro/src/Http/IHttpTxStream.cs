/*
 * Operations that a response body stream forwards to its owning response handler.
 */
namespace CyreTro.Http
{
    public interface IHttpTxStream
    {
        void StreamClose();
        void StreamFlush();
        void StreamWrite(System.Byte[] aBuffer, int aOffset, int aCount);
    }
}
