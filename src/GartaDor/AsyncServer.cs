/*
 * Receives syslog datagrams over UDP and hands each one from a permitted sender to SyslogReceived
 * subscribers. The constructor settles the port and bind address, Start binds an IPv4 UDP socket
 * and posts one BeginReceiveFrom, and AcceptCallBack completes that receive, filters, counts and
 * copies the datagram, then posts the next receive. Only one receive is outstanding at a time, so
 * the shared _Buffer and _RemoteEndpoint are reused for every datagram. StopSyslogServer sets
 * _SocketCanceled before closing, so the callback that then fails reports "Socket Canceled" and
 * does not re-arm. Failures are raised through AsyncServerError.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;
using FGGeneral;

namespace GartaDor;

public class AsyncServer{

    #region "Attributes"

    private Socket _ServerSocket;
    private int _Port;
    private Thread SocketThread;
    /// <summary>
    /// Allocated by SetupServerSocket as _BufferLength + 1 bytes, and filled by at most
    /// _BufferLength bytes per receive.
    /// </summary>
    private byte[] _Buffer;
    private int _BufferLength = 4096;
    private long _SyslogCounter;
    private IPEndPoint _RemoteEndpoint;
    private IPAddress _BindingAddress;
    private bool _SocketCanceled;

    /// <summary>
    /// Wraps from Int16.MaxValue back to 1 in UpdateSyslogCount, so it never overflows.
    /// </summary>
    private Int16 mTotalSyslogCounts;
    private Int64 mOldTotalSyslogCounts;

    private Int64 mTotalByteCounts;
    private Int64 mOldTotalByteCounts;

    private string _UUID;

    #endregion

    #region "Types/Events/Properties"

    /// <summary>
    /// Carries a socket and its buffer as the async state that ReceiveCallBack casts back.
    /// </summary>
    public class ConnectionInfo
    {
        internal Socket Socket = null;
        internal byte[] Buffer = null;
    }

    public delegate void DatareceivedEventHandler(DateTime inDatetime, string IPaddress, string Data, int Bytes);
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event DatareceivedEventHandler Datareceived;

    /// <summary>
    /// Raised on the thread that completes the receive, so handlers must not assume a particular
    /// thread.
    /// </summary>
    public delegate void SyslogReceivedEventHandler(FGGeneral.SyslogPacket Packet);
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event SyslogReceivedEventHandler SyslogReceived;

    public delegate void AsyncServerErrorEventHandler(string SubRoutine, string Message);
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public event AsyncServerErrorEventHandler AsyncServerError;

    public string UUID
    {
        get { return _UUID; }
    }

    public Int16 TotalSyslogCounts
    {
        get { return mTotalSyslogCounts; }
    }

    public Int16 OldTotalSyslogCounts
    {
        // Only the Int16 setter writes the backing field, so this checked narrowing cannot
        // overflow.
        get { return checked((short)mOldTotalSyslogCounts); }
        set { mOldTotalSyslogCounts = value; }
    }

    public Int64 TotalByteCounts
    {
        get { return mTotalByteCounts; }
    }

    public Int16 OldTotalByteCounts
    {
        get { return checked((short)mOldTotalByteCounts); }
        set { mOldTotalByteCounts = value; }
    }

    public int SyslogPort
    {
        get { return _Port; }
    }

    public IPAddress BindingAddress
    {
        get { return _BindingAddress; }
    }
    #endregion

    #region "Public Sub./Functions/Events"

    public bool Start()
    {
        try
        {
            return SetupServerSocket();
        }
        catch (Exception ex)
        {
            AsyncServerError?.Invoke("Error in AsyncServer Start", ex.Message);

            return false;
        }
    }

    /// <summary>
    /// Returns true when a bound socket was closed, or when closing it threw; returns false when
    /// there was no socket or it was unbound. The field is nulled in every case, so SyslogStatus
    /// reports false afterwards.
    /// </summary>
    public bool StopSyslogServer()
    {
        try
        {
            if (!Information.IsNothing(_ServerSocket))
            {
                if (_ServerSocket.IsBound)
                {
                    // Set before Close so the pending receive, which fails once the socket is
                    // closed, is treated as a stop rather than an error to retry.
                    _SocketCanceled = true;
                    _ServerSocket.Close();
                    _ServerSocket.Dispose();
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            AsyncServerError?.Invoke("StopSyslogServer", ex.Message);
            return true;
        }
        finally
        {
            _ServerSocket = null;
        }

        return false;
    }

    public bool SyslogStatus()
    {
        try
        {
            if (!Information.IsNothing(_ServerSocket))
            {
                return _ServerSocket.IsBound;
            }
        }
        catch (Exception ex)
        {
            return false;
        }

        return false;
    }


    #endregion

    #region "Private Sub./Functions/Events"

    private void UpdateSyslogCount()
    {
        try
        {
            // For example, 32766 becomes 32767, and the next call sets it to 1 rather than 0.
            if (mTotalSyslogCounts != Int16.MaxValue)
            {
                mTotalSyslogCounts = checked((short)(mTotalSyslogCounts + 1));
            }
            else if (mTotalSyslogCounts == Int16.MaxValue)
            {
                mTotalSyslogCounts = 1;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private bool SetupServerSocket()
    {
        try
        {
            IPEndPoint LocalEndpoint = new IPEndPoint(_BindingAddress, _Port);
            _RemoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
            // Reset so that a Start after StopSyslogServer re-arms receives again.
            _SocketCanceled = false;

            _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _ServerSocket.Bind(LocalEndpoint);
            // The extra byte is never written by a receive, since only _BufferLength bytes are
            // requested.
            _Buffer = new byte[_BufferLength + 1];

            EndPoint remote = _RemoteEndpoint;
            _ServerSocket.BeginReceiveFrom(_Buffer, 0, _BufferLength, SocketFlags.None, ref remote, new AsyncCallback(AcceptCallBack), _ServerSocket);
            _RemoteEndpoint = (IPEndPoint)remote;

            Debug.WriteLine("AsyncServer Startet Binded to : " + _BindingAddress.ToString() + " Port : " + _Port);

            return true;
        }
        catch (Exception ex)
        {
            AsyncServerError?.Invoke("AsyncServer SetupServerSocket", ex.Message);
            // Closes a socket that was created but failed to bind, so the port is not held after
            // Start returns false.
            _ServerSocket?.Close();
            return false;
        }
    }

    private void AcceptCallBack(IAsyncResult Result)
    {
        try
        {
            int workerThreads;
            int completionPortThreads;

            // A thread-pool shortage is only reported; the datagram is still processed.
            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
            if (workerThreads == 0)
            {
                AsyncServerError?.Invoke("AcceptCallback", "No more space in threadpool");
            }
            EndPoint remote = _RemoteEndpoint;
            var SyslogByteCount = _ServerSocket.EndReceiveFrom(Result, ref remote);
            _RemoteEndpoint = (IPEndPoint)remote;
            if (Startup.AllowedIP.Contains(_RemoteEndpoint.Address) || Startup.AllowedIP.Contains(IPAddress.Any))
            {
                UpdateSyslogCount();
                // Counted in Int64, and TotalByteCounts reads it as Int64.
                mTotalByteCounts = checked(mTotalByteCounts + SyslogByteCount);

                // One byte longer than the datagram, so the last byte stays zero; a 120-byte
                // datagram yields a 121-byte array whose final byte is 0.
                byte[] tempBuffer = new byte[SyslogByteCount + 1];
                Array.Copy(_Buffer, tempBuffer, SyslogByteCount);
                SyslogReceived?.Invoke(new SyslogPacket(DateTime.Now, _RemoteEndpoint.Address.ToString(), tempBuffer, true));
            }
            else
            {
                Debug.WriteLine("Denied Access "+_RemoteEndpoint.Address.ToString());
            }
            // Zeroes the whole buffer so that bytes from a longer earlier datagram cannot appear
            // in the error dump below.
            Array.Clear(_Buffer, 0, _Buffer.Length);
            // After StopSyslogServer no new receive is posted, which ends the receive loop.
            if (_SocketCanceled == false)
            {
                remote = _RemoteEndpoint;
                _ServerSocket.BeginReceiveFrom(_Buffer, 0, _BufferLength, SocketFlags.None, ref remote, new AsyncCallback(AcceptCallBack), _ServerSocket);
                _RemoteEndpoint = (IPEndPoint)remote;
            }
        }
        catch (Exception ex)
        {
            if (_SocketCanceled == false)
            {
                Debug.WriteLine("Error in AcceptCallback "+ex.Message);
                AsyncServerError?.Invoke("AsyncServer AcceptCallBack", ex.Message);
                // Decodes the entire buffer, trailing zero bytes included, because the failed
                // receive gave no byte count.
                var tempDataString = Encoding.ASCII.GetString(_Buffer);
                AsyncServerError?.Invoke("AsyncServer AcceptCallBack Data", tempDataString);
                EndPoint retryRemote = _RemoteEndpoint;
                // A socket that can no longer receive makes the retry throw; that is reported
                // here, as an exception leaving a thread-pool callback ends the process.
                try
                {
                    _ServerSocket.BeginReceiveFrom(_Buffer, 0, _BufferLength, SocketFlags.None, ref retryRemote, new AsyncCallback(AcceptCallBack), _ServerSocket);
                    _RemoteEndpoint = (IPEndPoint)retryRemote;
                }
                catch (Exception retryEx)
                {
                    AsyncServerError?.Invoke("AsyncServer AcceptCallBack", retryEx.Message);
                }
            }
            else
            {
                AsyncServerError?.Invoke("AsyncServer AcceptCallBack", "Socket Canceled");
            }
        }
    }

    /// <summary>
    /// Continues a receive loop on a per-connection socket: each read with data posts the next read
    /// into the same buffer, and a zero-byte read closes the connection.
    /// </summary>
    private void ReceiveCallBack(IAsyncResult Result)
    {
        ConnectionInfo ci = (ConnectionInfo)Result.AsyncState;

        try
        {
            int BytesRead = ci.Socket.EndReceive(Result);

            if (BytesRead > 0)
            {
                var DataString = Encoding.ASCII.GetString(ci.Buffer);
                ci.Socket.BeginReceive(ci.Buffer, 0, _BufferLength, 0, new AsyncCallback(ReceiveCallBack), ci);
            }
            else
            {
                CloseConnection(ci);
            }
        }
        catch (Exception ex)
        {
            AsyncServerError?.Invoke("AsyncServer ReceiveCallBack", ex.Message);
        }
    }

    private void CloseConnection(ConnectionInfo ci)
    {
        ci.Socket.Close();
    }

    #endregion

    #region "Constructors/Destructors"

    public AsyncServer(string BindingAddress, int SyslogPort)
    {
        try
        {
            _UUID = Guid.NewGuid().ToString();

            if (SyslogPort == 0)
            {
                _Port = 514;
            }
            else
            {
                _Port = SyslogPort;
            }

            if (!string.IsNullOrEmpty(BindingAddress))
            {
                if (BindingAddress == "0.0.0.0")
                {
                    _BindingAddress = IPAddress.Any;
                }
                else if (IPAddress.TryParse(BindingAddress, out _BindingAddress) == false)
                {
                    _BindingAddress = IPAddress.Any;
                }
            }
            else
            {
                _BindingAddress = IPAddress.Any;
            }
        }
        catch (Exception ex)
        {
        }
    }

    #endregion
}
