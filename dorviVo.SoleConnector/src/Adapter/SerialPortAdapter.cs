/*
 * Wraps a serial port in a byte-level adapter that a single background thread keeps open and reads
 * from, while callers write through Send. The constructor derives a chunk size and a write timeout
 * from the baud rate, the frame size and the response time. It then starts the worker thread.
 * Serial port events only wake the worker through ExecuteSignal. The worker and Send share the
 * port under Lock, so opening, replacing, reading and writing never overlap. Readiness changes,
 * received bytes and sent chunks are reported as events, and Dispose cancels the worker and joins
 * it before it releases the port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace dorviVo.SoleConnector.Adapter
{
    public sealed class SerialPortAdapter : IAdapter
    {
        /// <summary>
        /// Copy of the source's token, taken at construction, so cancellation checks still work
        /// after Dispose has disposed the source and cleared CancellationTokenSource.
        /// </summary>
        private readonly CancellationToken CancellationToken;
        /// <summary>
        /// Number of bytes written per chunk, always at least 1. It also sizes the read buffer of
        /// every port that CreateSerialPort builds.
        /// </summary>
        private int PartitionSize;
        /// <summary>
        /// Time the worker waits between open attempts while the port is closed, and the time
        /// budget one outgoing chunk is sized to fill.
        /// </summary>
        private readonly TimeSpan ResponseTime;
        private readonly TimeSpan PortOpenPollingTime;
        /// <summary>
        /// Used as both the response time and the port-open polling time by the shorter
        /// constructors.
        /// </summary>
        private static readonly TimeSpan DEFAULT_RESPONSE_TIME = TimeSpan.FromMilliseconds(100.0);

        private CancellationTokenSource CancellationTokenSource;
        private SerialPort SerialPort;
        /// <summary>
        /// Settings fixed at construction, so every replacement port that CreateSerialPort builds
        /// gets the same configuration.
        /// </summary>
        private readonly SerialPortParameters SerialPortParameters;

        private Thread BackgroundThread;
        /// <summary>
        /// Auto-reset, so several serial events that arrive before the worker wakes collapse into
        /// one pass of the loop.
        /// </summary>
        private AutoResetEvent ExecuteSignal;

        /// <summary>
        /// Counts the bits on the wire for one byte: a start bit, the data bits, an optional parity
        /// bit and the stop bits. For example, 8 data bits, no parity and one stop bit give 1 + 8 +
        /// 1 = 10.
        /// </summary>
        private static double GetFrameSize(int dataBits, Parity parity, StopBits stopBits)
        {
            double result = 1.0 + (double)dataBits;
            if (parity != Parity.None)
            {
                result += 1.0;
            }
            switch (stopBits)
            {
                case StopBits.One:
                    return result + 1.0;
                case StopBits.OnePointFive:
                    return result + 1.5;
                case StopBits.Two:
                    return result + 2.0;
            }
            // StopBits.None matches no case and adds nothing.
            return result;
        }
        /// <summary>
        /// Lazily splits data into full chunks of partitionSize bytes plus a shorter tail. For
        /// example, 10 bytes with size 4 give 4, 4 and 2 bytes, and empty data gives nothing.
        /// Because this is an iterator, the argument checks run on the first MoveNext, not at the
        /// call.
        /// </summary>
        private static IEnumerable<byte[]> GetPartitions(IReadOnlyList<byte> data, int partitionSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (partitionSize < 1)
            {
                throw new ArgumentOutOfRangeException("partitionSize", partitionSize, "Partition size must be positive.");
            }
            // A byte array takes the block-copy path; any other list is copied element by element.
            // Both paths produce the same chunks.
            byte[] array = data as byte[];
            int fullPartitionCount;
            if (array != null)
            {
                fullPartitionCount = data.Count / partitionSize;
                if (fullPartitionCount > 0)
                {
                    // Every full chunk is yielded in this one buffer, which the next iteration
                    // overwrites, so a consumer has to finish with a chunk before it advances.
                    byte[] partition = new byte[partitionSize];
                    int i = 0;
                    while (i < fullPartitionCount)
                    {
                        Array.Copy(array, i * partitionSize, partition, 0, partitionSize);
                        yield return partition;
                        i++;
                    }
                }

                // fullPartitionsLength is the count of bytes already covered by full chunks. The tail gets its own
                // array of exactly the leftover length.
                var fullPartitionsLength = fullPartitionCount * partitionSize;
                if (fullPartitionsLength < data.Count)
                {
                    var tailLength = data.Count - fullPartitionsLength;
                    var tail = new byte[tailLength];
                    Array.Copy(array, fullPartitionsLength, tail, 0, tailLength);
                    yield return tail;
                }
            }
            else
            {
                // Index-based copy for lists that are not arrays, with the same chunk layout as
                // the array path.
                fullPartitionCount = data.Count / partitionSize;
                if (fullPartitionCount > 0)
                {
                    byte[] partition = new byte[partitionSize];
                    int i = 0;
                    while (i < fullPartitionCount)
                    {
                        int offset = i * partitionSize;
                        for (int j = 0; j < partitionSize; j++)
                        {
                            partition[j] = data[offset + j];
                        }
                        yield return partition;
                        i++;
                    }
                }

                int fullPartitionsLength = fullPartitionCount * partitionSize;
                if (fullPartitionsLength < data.Count)
                {
                    byte[] tail = new byte[data.Count - fullPartitionsLength];
                    for (int k = 0; k < tail.Length; k++)
                    {
                        tail[k] = data[fullPartitionsLength + k];
                    }
                    yield return tail;
                }
            }
        }
        /// <summary>
        /// Delegates to the full constructor with the 100 ms default for both timing values.
        /// </summary>
        public SerialPortAdapter(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits) : this(portName, baudRate, dataBits, parity, stopBits, DEFAULT_RESPONSE_TIME, DEFAULT_RESPONSE_TIME)
        {
        }
        public SerialPortAdapter(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, TimeSpan responseTime) : this(portName, baudRate, dataBits, parity, stopBits, responseTime, responseTime)
        {
        }
        /// <summary>
        /// Guards SerialPort and every open, read, write and replacement of it, shared by the
        /// worker thread, Send and Dispose.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Held for a whole Send, so the chunks of two concurrent messages never interleave on the
        /// wire.
        /// </summary>
        private readonly object SendLock = new object();
        public SerialPortAdapter(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, TimeSpan responseTime, TimeSpan portOpenPollingTime)
        {
            IsDisposed = false;
            // Created before the try so that Dispose, called from the catch, always has a source
            // to cancel.
            CancellationTokenSource = new CancellationTokenSource();
            CancellationToken = CancellationTokenSource.Token;
            try
            {
                ResponseTime = responseTime;
                PortOpenPollingTime = portOpenPollingTime;
                IsReady = false;
                ExecuteSignal = new AutoResetEvent(false);
                SerialPortParameters.PortName = portName;
                SerialPortParameters.BaudRate = baudRate;
                SerialPortParameters.DataBits = dataBits;
                SerialPortParameters.Parity = parity;
                SerialPortParameters.StopBits = stopBits;

                // Frames per second. For example, 115200 baud with 10-bit frames gives 11520 bytes
                // per second.
                double bytesPerSecond = (double)baudRate / GetFrameSize(dataBits, parity, stopBits);
                // Bytes that fit into one response time. At 11520 bytes per second and 100 ms this
                // is round(1152.0) = 1152. A zero or tiny response time rounds to 0, which is
                // raised to 1.
                PartitionSize = (int)Math.Round(ResponseTime.TotalSeconds * bytesPerSecond);
                if (PartitionSize <= 0)
                {
                    PartitionSize = 1;
                }
                // Room for eight chunks, 9216 bytes in the 1152-byte example.
                SerialPortParameters.WriteBufferSize = 8 * PartitionSize;
                // Milliseconds for one chunk times 1.5. In the example, 1500 * 1152 / 11520 = 150
                // ms. A result that rounds to 0 or less is replaced by 10 ms.
                int writeTimeoutMs = (int)Math.Round(1500.0 * (double)PartitionSize / bytesPerSecond);
                if (writeTimeoutMs <= 0)
                {
                    writeTimeoutMs = 10;
                }
                SerialPortParameters.WriteTimeout = writeTimeoutMs;
                CreateSerialPort();
                BackgroundThread = new Thread(BackgroundThreadEntryPoint)
                {
                    IsBackground = true,
                    Name = GetType().FullName + ".BackgroundThread",
                    Priority = ThreadPriority.AboveNormal
                };
                // Signalled before Start so the first loop pass tries to open the port at once.
                ExecuteSignal.Set();
                BackgroundThread.Start();
            }
            catch
            {
                // Releases whatever was created so far, including a started thread, before the
                // exception propagates.
                Dispose();
                throw;
            }
        }
        /// <summary>
        /// Builds a fresh, unopened port from SerialPortParameters and hooks its data, error and
        /// pin events to wake the worker. It is called at construction and whenever a failed open
        /// leaves the old port unusable.
        /// </summary>
        private void CreateSerialPort()
        {
            SerialPort = new SerialPort();
            SerialPort.DataReceived += OnSerialPortEvent;
            SerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(delegate (object s, SerialErrorReceivedEventArgs e)
            {
                OnSerialPortEvent(s, e);
            });
            SerialPort.PinChanged += OnSerialPortEvent;
            SerialPort.PortName = SerialPortParameters.PortName;
            SerialPort.BaudRate = SerialPortParameters.BaudRate;
            SerialPort.DataBits = SerialPortParameters.DataBits;
            SerialPort.Parity = SerialPortParameters.Parity;
            SerialPort.StopBits = SerialPortParameters.StopBits;
            SerialPort.WriteBufferSize = SerialPortParameters.WriteBufferSize;
            SerialPort.WriteTimeout = SerialPortParameters.WriteTimeout;
            SerialPort.ReadBufferSize = 8 * PartitionSize;
            // A zero read timeout lets Read return without blocking. The worker only reads the
            // count that BytesToRead reported.
            SerialPort.ReadTimeout = 0;
            SerialPort.Handshake = Handshake.RequestToSend;
            SerialPort.RtsEnable = true;
            SerialPort.DtrEnable = true;
            SerialPort.Encoding = Encoding.UTF8;
            SerialPort.NewLine = Environment.NewLine;
            SerialPort.ParityReplace = 0;
            SerialPort.DiscardNull = false;
            // Raises DataReceived as soon as a single byte arrives, so the worker wakes for every
            // arrival.
            SerialPort.ReceivedBytesThreshold = 1;
        }
        /// <summary>
        /// Closes the port after an I/O failure and wakes the worker so it tries to reopen on its
        /// next pass. An IOException from Close is ignored.
        /// </summary>
        private void OnError()
        {
            try
            {
                SerialPort.Close();
            }
            catch (IOException)
            {
            }
            ExecuteSignal.Set();
        }
        /// <summary>
        /// Shared handler for the port's events. It only signals the worker, and after cancellation
        /// it does nothing.
        /// </summary>
        private void OnSerialPortEvent(object sender, EventArgs e)
        {
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }
            ExecuteSignal.Set();
        }
        /// <summary>
        /// Ensures the port is open and returns the resulting IsReady, which raises IsReadyChanged
        /// when the value flips. It can replace SerialPort, so callers hold Lock.
        /// </summary>
        private bool OpenSerialPort()
        {
            if (SerialPort.IsOpen)
            {
                IsReady = true;
            }
            else
            {
                try
                {
                    // An open is attempted only if the port name is currently listed; otherwise
                    // the adapter just reports not ready.
                    if (SerialPort.GetPortNames().Contains(SerialPort.PortName))
                    {
                        // Open runs on its own thread so that a hanging open can be bounded by a
                        // time limit. Exceptions from Open are dropped there, and success is
                        // judged afterwards by IsOpen.
                        Thread openThread = new Thread(delegate ()
                        {
                            try
                            {
                                SerialPort.Open();
                            }
                            catch (Exception ex)
                            {
                                string message = ex.Message;
                            }
                        })
                        {
                            Name = "openThread"
                        };
                        openThread.Start();
                        // Waits at most 3000 ms. On timeout the port object is discarded and
                        // rebuilt, and the adapter reports not ready.
                        if (!openThread.Join(3000))
                        {
                            openThread.Interrupt();
                            openThread.Join();
                            SerialPort.Dispose();
                            SerialPort = null;
                            CreateSerialPort();
                            IsReady = false;
                        }
                        else
                        {
                            // Open finished without opening the port, so the object is replaced
                            // with a fresh one before the next attempt.
                            if (!SerialPort.IsOpen)
                            {
                                SerialPort.Dispose();
                                SerialPort = null;
                                CreateSerialPort();
                                IsReady = false;
                            }
                            else
                            {
                                IsReady = true;
                            }
                        }
                    }
                    else
                    {
                        IsReady = false;
                    }
                }
                catch (IOException)
                {
                    IsReady = false;
                }
                catch (UnauthorizedAccessException)
                {
                    IsReady = false;
                }
            }
            return IsReady;
        }

        public string PortName
        {
            get
            {
                return SerialPort?.PortName;
            }
        }
        /// <summary>
        /// Worker loop. It waits for a signal or a timeout, ensures the port is open under Lock,
        /// and forwards whatever bytes are waiting.
        /// </summary>
        private void BackgroundThreadEntryPoint()
        {
            // While the port is open the wait is infinite, so only serial events or Dispose wake
            // the worker. While it is closed, the wait is ResponseTime, so opening is retried at
            // that interval.
            TimeSpan dueTime = Timeout.InfiniteTimeSpan;
            TimeSpan timeout = TimeSpan.Zero;
            while (!CancellationToken.IsCancellationRequested)
            {
                ExecuteSignal.WaitOne(timeout);
                // Checked again after waking and again inside Lock, because Dispose cancels and
                // then signals and may be waiting to take Lock.
                if (CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                lock (Lock)
                {
                    if (CancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    if (!OpenSerialPort())
                    {
                        timeout = ResponseTime;
                    }
                    else
                    {
                        timeout = dueTime;
                        int bytesToRead;
                        try
                        {
                            bytesToRead = SerialPort.BytesToRead;
                        }
                        catch (InvalidOperationException)
                        {
                            // The port became unusable: it is closed and the worker retries on the
                            // next pass, which OnError's signal triggers at once.
                            OnError();
                            continue;
                        }
                        // Pin and error events also wake the worker, so a pass with no bytes
                        // waiting is normal.
                        if (bytesToRead < 1)
                        {
                            continue;
                        }
                        byte[] buffer = new byte[bytesToRead];
                        int bytesRead;
                        try
                        {
                            bytesRead = SerialPort.Read(buffer, 0, buffer.Length);
                        }
                        catch (InvalidOperationException)
                        {
                            OnError();
                            continue;
                        }
                        catch (IOException)
                        {
                            // An IOException while reading closes the port, and the worker reopens
                            // it on the next pass; a read that returns 0 bytes ends the worker
                            // thread after the port is closed.
                            OnError();
                            continue;
                        }
                        if (bytesRead == 0)
                        {
                            SerialPort.Close();
                            return;
                        }
                        // A full read is passed as the buffer itself; a short read is wrapped in an
                        // ArraySegment over the bytes actually read.
                        if (bytesRead == buffer.Length)
                        {
                            OnDataReceived(buffer);
                        }
                        else
                        {
                            OnDataReceived(new ArraySegment<byte>(buffer, 0, bytesRead));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raised on the worker thread while Lock is held, so handlers delay further reads and
        /// sends until they return.
        /// </summary>
        public event EventHandler<AdapterDataEventArgs> DataReceived;
        private void OnDataReceived(AdapterDataEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // The delegate is read once into a local, so an unsubscribe between the null check and
            // the call cannot make the invocation fail.
            EventHandler<AdapterDataEventArgs> dataReceived = DataReceived;
            if (dataReceived != null)
            {
                dataReceived(this, e);
            }
        }
        private void OnDataReceived(IReadOnlyList<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Timestamped with local time when the event is raised, not when the bytes reached the
            // port.
            OnDataReceived(new AdapterDataEventArgs(data, DateTime.Now));
        }
        public event EventHandler<AdapterDataEventArgs> DataSent;
        private void OnDataSent(AdapterDataEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            EventHandler<AdapterDataEventArgs> dataSent = DataSent;
            if (dataSent != null)
            {
                dataSent(this, e);
            }
        }
        private void OnDataSent(IReadOnlyList<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            OnDataSent(new AdapterDataEventArgs(data, DateTime.Now));
        }
        public event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;
        private void OnIsReadyChanged(AdapterIsReadyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            EventHandler<AdapterIsReadyChangedEventArgs> isReadyChanged = IsReadyChanged;
            if (isReadyChanged != null)
            {
                isReadyChanged(this, e);
            }
        }
        private void OnIsReadyChanged(bool isReady)
        {
            OnIsReadyChanged(new AdapterIsReadyChangedEventArgs(isReady, DateTime.Now));
        }

        private bool BackingFieldIsReady;
        /// <summary>
        /// Reports false after disposal even if the last known port state was open.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return BackingFieldIsReady && !IsDisposed;
            }
            private set
            {
                // IsReadyChanged fires only on an actual change, so repeated open checks do not
                // flood listeners.
                if (BackingFieldIsReady == value)
                {
                    return;
                }
                BackingFieldIsReady = value;
                OnIsReadyChanged(value);
            }
        }
        /// <summary>
        /// Writes data chunk by chunk and raises DataSent after each chunk. Empty data writes
        /// nothing. If the port cannot be opened it throws SerialPortOpeningException. A write
        /// failure or cancellation stops it quietly, and the chunks already written stay sent.
        /// </summary>
        public void Send(IReadOnlyList<byte> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            lock (SendLock)
            {
                foreach (byte[] array in GetPartitions(data, PartitionSize))
                {
                    // Lock is taken per chunk rather than per message, so the worker can read
                    // incoming data between chunks.
                    lock (Lock)
                    {
                        if (CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        if (!OpenSerialPort())
                        {
                            throw new SerialPortOpeningException();
                        }
                        try
                        {
                            SerialPort.Write(array, 0, array.Length);
                            OnDataSent(array);
                        }
                        catch (InvalidOperationException)
                        {
                            // The InvalidOperationException, TimeoutException and IOException
                            // handlers all close the port, wake the worker and drop the remaining
                            // chunks without raising an exception.
                            OnError();
                            break;
                        }
                        catch (TimeoutException)
                        {
                            OnError();
                            break;
                        }
                        catch (IOException)
                        {
                            OnError();
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Discards both buffers before closing, so pending outgoing and incoming bytes are lost.
        /// It does nothing when there is no port or it is not open, and any exception is swallowed.
        /// </summary>
        public void ClosePort()
        {
            if (SerialPort == null || !SerialPort.IsOpen)
            {
                return;
            }
            try
            {
                SerialPort.DiscardOutBuffer();
                SerialPort.DiscardInBuffer();
                SerialPort.Close();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Cancels first, then signals so a waiting worker wakes, sees the cancellation and exits.
        /// It joins the worker before releasing the port under Lock. Fields are cleared as they are
        /// released, so a second call only sets IsDisposed again.
        /// </summary>
        public void Dispose()
        {
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
            if (ExecuteSignal != null)
            {
                ExecuteSignal.Set();
            }
            if (BackgroundThread != null)
            {
                // A thread that was created but never started, for example when the constructor
                // failed, cannot be joined.
                if (!BackgroundThread.ThreadState.HasFlag(ThreadState.Unstarted))
                {
                    BackgroundThread.Join();
                }
                BackgroundThread = null;
            }
            lock (Lock)
            {
                if (SerialPort != null)
                {
                    ClosePort();
                    try
                    {
                        SerialPort.Dispose();
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                    }
                    SerialPort.DataReceived -= OnSerialPortEvent;
                    SerialPort.Disposed -= OnSerialPortEvent;
                    SerialPort.ErrorReceived -= OnSerialPortEvent;
                    SerialPort.PinChanged -= OnSerialPortEvent;
                    SerialPort = null;
                }
                if (ExecuteSignal != null)
                {
                    ExecuteSignal.Dispose();
                    ExecuteSignal = null;
                }
                if (CancellationTokenSource != null)
                {
                    CancellationTokenSource.Dispose();
                    CancellationTokenSource = null;
                }
                IsDisposed = true;
            }
        }
    }
}
