/*
 * Listens on one TCP endpoint and hands each accepted connection to a pooled TcpSession taken from
 * a fixed set made up front, all of whose send and receive buffers are slices of one shared byte
 * array. Accept operations reuse kMaxAcceptEventArgs SocketAsyncEventArgs objects kept on a stack,
 * and a semaphore's count mirrors how many are on it. A second semaphore does the same for free
 * sessions, so taking from an empty stack blocks rather than failing. StartSocket builds both
 * pools and starts accepting. DisposeSocket tears them down by waiting for every pooled object to
 * come back, and Suspend, Resume and Dispose move between these two under one lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CyreTro.Tcp
{
    public class TcpServer : ITcpServer, IDisposable
    {
        private const int kMaxAcceptBacklog = 100;
        /// <summary>
        /// Number of accept args created per start; it is also the initial and maximum count of
        /// iAcceptSemaphore and the number of waits DisposeSocket makes before it can dispose them.
        /// </summary>
        private const int kMaxAcceptEventArgs = 20;
        private const int kMaxReceiveBufferBytes = 16 * 1024;
        private const int kMaxSendBufferBytes = 256 * 1024;
        private readonly IPAddress iAddress;
        private readonly int iPort;
        private readonly int iMaxConnections;
        private readonly ITcpSessionHandler iTcpSessionHandler;
        /// <summary>
        /// Recreated by each StartSocket and cancelled by DisposeSocket; the sessions built in a
        /// start share its token.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Counts the args currently on iAcceptEventArgs: every Pop follows a WaitOne and every
        /// Push is followed by a Release, and iTcpSessionSemaphore keeps the same rule for
        /// iFreeSessions.
        /// </summary>
        private Semaphore iAcceptSemaphore;
        private Semaphore iTcpSessionSemaphore;
        private readonly Stack<SocketAsyncEventArgs> iAcceptEventArgs;
        private readonly Stack<TcpSession> iFreeSessions;
        /// <summary>
        /// Holds every session of the current start, busy or free, for diagnostics and shutdown;
        /// unlike iFreeSessions it is never popped when a connection arrives.
        /// </summary>
        private readonly List<TcpSession> iSessions;
        private readonly byte[] iBuffer;
        private Socket iListenSocket;
        /// <summary>
        /// True between Suspend and Resume, while no listen socket or pools exist.
        /// </summary>
        private bool iSuspended;
        private readonly object iSuspendResumeLock;

        public TcpServer(string aAddress, uint aPort, uint aMaxConnections, ITcpSessionHandler aTcpSessionHandler)
        {
            // IPAddress.Parse accepts only a literal IP address and throws on anything else, such
            // as a host name.
            iAddress = IPAddress.Parse(aAddress);
            iPort = (int)aPort;
            iMaxConnections = (int)aMaxConnections;
            iTcpSessionHandler = aTcpSessionHandler;
            // Each connection gets a 16 KiB receive slice followed by a 256 KiB send slice; for 4
            // connections that is 4*16384 + 4*262144 = 1,114,112 bytes, allocated once and reused
            // by every later StartSocket.
            iBuffer = new byte[(iMaxConnections * kMaxReceiveBufferBytes) + (iMaxConnections * kMaxSendBufferBytes)];
            iFreeSessions = new Stack<TcpSession>(iMaxConnections);
            iAcceptEventArgs = new Stack<SocketAsyncEventArgs>(kMaxAcceptEventArgs);
            iSessions = new List<TcpSession>();
            iSuspendResumeLock = new object();
            // The server is bound and accepting before the constructor returns.
            StartSocket();
        }

        /// <summary>
        /// Returns an array snapshot so callers can enumerate it after the lock on iSessions is
        /// released.
        /// </summary>
        public IEnumerable<ITcpSessionDiagnostics> GetDiagnostics()
        {
            lock (iSessions)
            {
                var diagnostics = new List<ITcpSessionDiagnostics>();
                foreach (var s in iSessions)
                {
                    diagnostics.Add(s.GetDiagnostics());
                }
                return diagnostics.ToArray();
            }
        }

        private void DisposeSocket()
        {
            // Closing the listen socket makes pending accepts complete with an error.
            // ProcessAccept starts a new accept only on Success or ConnectionReset, so the chain
            // stops and each args object returns to the stack.
            iListenSocket.Close();
            iListenSocket.Dispose();

            iCancellationTokenSource.Cancel();

            // Wait for all accept calls to complete.
            for (var i = 0; i < kMaxAcceptEventArgs; ++i)
            {
                // Each wait succeeds only once an args object is back on the stack, so after
                // kMaxAcceptEventArgs waits all of them are idle and can be unhooked and disposed.
                iAcceptSemaphore.WaitOne();
                lock (iAcceptEventArgs)
                {
                    var acceptEventArg = iAcceptEventArgs.Pop();
                    acceptEventArg.Completed -= AcceptCompleted;
                    acceptEventArg.Dispose();
                }
            }

            lock (iSessions)
            {
                foreach (var s in iSessions)
                {
                    // Sessions are closed before the loop below, which blocks until each of the
                    // iMaxConnections sessions has been pushed back onto iFreeSessions by
                    // SessionComplete.
                    s.Close();
                }

                // Close sessions
                for (var i = 0; i < iMaxConnections; ++i)
                {
                    // This wait runs while iSessions is locked, so GetDiagnostics blocks until
                    // every session has returned.
                    iTcpSessionSemaphore.WaitOne();
                    TcpSession session;
                    lock (iFreeSessions)
                    {
                        session = iFreeSessions.Pop();
                    }
                    session.Dispose();
                    // Removing each disposed session leaves iSessions empty, so the next
                    // StartSocket lists only its own new sessions.
                    iSessions.Remove(session);
                }
            }

            iAcceptSemaphore.Dispose();
            iTcpSessionSemaphore.Dispose();
        }

        private void StartSocket()
        {
            iCancellationTokenSource = new CancellationTokenSource();
            // Starts at full count because all args are pushed onto the stack just below.
            iAcceptSemaphore = new Semaphore(kMaxAcceptEventArgs, kMaxAcceptEventArgs);

            // Create message tasks for accepting connections.
            for (var i = 0; i < kMaxAcceptEventArgs; ++i)
            {
                var acceptEventArg = new SocketAsyncEventArgs();
                acceptEventArg.Completed += AcceptCompleted;
                iAcceptEventArgs.Push(acceptEventArg);
            }

            // Create session tasks.
            var offset = 0;
            iTcpSessionSemaphore = new Semaphore(iMaxConnections, iMaxConnections);
            for (uint i = 0; i < iMaxConnections; ++i)
            {
                // Session i's receive slice starts at i*(16384+262144) = i*278528 and its send
                // slice 16384 later; session 1, for example, receives at 278528 and sends from
                // 294912.
                var session = new TcpSession(iTcpSessionHandler, iCancellationTokenSource.Token, iBuffer, offset, kMaxReceiveBufferBytes, offset + kMaxReceiveBufferBytes, kMaxSendBufferBytes);
                iFreeSessions.Push(session);
                iSessions.Add(session);
                offset += kMaxReceiveBufferBytes + kMaxSendBufferBytes;
            }

            var endpoint = new IPEndPoint(iAddress, iPort);
            iListenSocket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            iListenSocket.NoDelay = true;
            iListenSocket.LingerState = new LingerOption(false, 0);
            iListenSocket.Bind(endpoint);
            iListenSocket.Listen(kMaxAcceptBacklog);
            // Starts the accept chain; each completed accept starts the next one from
            // ProcessAccept.
            BeginAccept();
        }

        private void AcceptCompleted(object aSender, SocketAsyncEventArgs aArgs)
        {
            ProcessAccept(aArgs);
        }

        private void BeginAccept()
        {
            // Blocks while every accept args object is in use.
            iAcceptSemaphore.WaitOne();
            SocketAsyncEventArgs acceptEventArg;
            lock (iAcceptEventArgs)
            {
                acceptEventArg = iAcceptEventArgs.Pop();
            }
            try
            {
                // When AcceptAsync returns false the accept finished synchronously and Completed
                // is not raised, so ProcessAccept must be called here.
                bool asyncOperationPending = iListenSocket.AcceptAsync(acceptEventArg);
                if (!asyncOperationPending)
                {
                    ProcessAccept(acceptEventArg);
                }
            }
            catch
            {
                lock (iAcceptEventArgs)
                {
                    // If AcceptAsync throws, for example on a listen socket already closed, the
                    // args go back and the count is restored, so DisposeSocket's waits can still
                    // all succeed.
                    iAcceptEventArgs.Push(acceptEventArg);
                }
                iAcceptSemaphore.Release();
            }
        }

        private void ProcessAccept(SocketAsyncEventArgs aArgs)
        {
            if (aArgs.SocketError == SocketError.Success)
            {
                // The next accept starts before this connection is handed on, so accepting goes on
                // while this thread may block on the session semaphore below.
                BeginAccept();

                // Obtain session. Will not be zero.
                var socket = aArgs.AcceptSocket;
                // Clearing AcceptSocket is needed before the args are reused: a non-null
                // AcceptSocket would be used as the socket for the next accept.
                aArgs.AcceptSocket = null;
                // Blocks until a session is free; with N max connections, the connection accepted
                // after N busy ones waits here.
                iTcpSessionSemaphore.WaitOne();
                TcpSession session;
                lock (iFreeSessions)
                {
                    session = iFreeSessions.Pop();
                }
                // SessionComplete is the callback the session uses to return itself to the pool.
                session.Run(socket, SessionComplete);
            }
            else if ((int)aArgs.SocketError == (int)SocketError.ConnectionReset)
            {
                // Triggered by shutdown of client celebrant.
                BeginAccept();
                aArgs.AcceptSocket = null;
            }

            // The args return to the pool on every outcome, including errors that start no new
            // accept; this is how the accept chain winds down when the listen socket closes.
            lock (iAcceptEventArgs)
            {
                iAcceptEventArgs.Push(aArgs);
            }
            iAcceptSemaphore.Release();
        }

        /// <summary>
        /// Returning the session and releasing the semaphore lets a ProcessAccept or DisposeSocket
        /// blocked in WaitOne go on.
        /// </summary>
        private void SessionComplete(TcpSession aSession)
        {
            lock (iFreeSessions)
            {
                iFreeSessions.Push(aSession);
            }
            iTcpSessionSemaphore.Release();
        }

        #region ITcpServer Members

        public uint Port
        {
            get
            {
                // Read from the bound socket, so binding to port 0 reports the port the system
                // picked.
                return (uint)(((IPEndPoint)iListenSocket.LocalEndPoint).Port);
            }
        }

        public string Address
        {
            get
            {
                return ((IPEndPoint)iListenSocket.LocalEndPoint).Address.ToString();
            }
        }

        /// <summary>
        /// Blocks until every session has been returned, then leaves the server with no listen
        /// socket; a second Suspend throws.
        /// </summary>
        public void Suspend()
        {
            lock (iSuspendResumeLock)
            {
                if (iSuspended)
                {
                    throw new InvalidOperationException("Attempt to suspend when already suspended");
                }
                DisposeSocket();
                iSuspended = true;
            }
        }

        /// <summary>
        /// Builds fresh sessions, accept args and a listen socket on the same address and port; the
        /// sessions from before Suspend were disposed.
        /// </summary>
        public void Resume()
        {
            lock (iSuspendResumeLock)
            {
                if (!iSuspended)
                {
                    throw new InvalidOperationException("Attempt to resume when not suspended");
                }
                StartSocket();
                iSuspended = false;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            lock (iSuspendResumeLock)
            {
                // A suspended server has already torn everything down, so there is nothing left to
                // release.
                if (!iSuspended)
                {
                    DisposeSocket();
                }
            }
        }

        #endregion
    }
}
