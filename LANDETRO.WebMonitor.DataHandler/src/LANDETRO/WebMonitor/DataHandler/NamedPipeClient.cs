/*
 * Sends one fixed-layout struct request over a local named pipe and reads back one fixed-layout
 * struct response. The send closes the pipe in its finally block whether it succeeds or fails, so
 * ConnectToServer must be called before each SendRequestAndGetResponse. Structs become bytes by
 * marshalling through unmanaged memory, so each message's size on the pipe is Marshal.SizeOf of
 * its type. The response reaches callers only through MessageReceived, along with the caller's
 * context object, and failures surface as NamedPipeIOException.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Raised when the named pipe cannot be opened, written or read.
    /// </summary>
    public class NamedPipeIOException : IOException
    {
        public NamedPipeIOException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Request/response client over a local named pipe. A request is written as the fixed
    /// layout of TRequest, the answer is read as the fixed layout of TResponse and handed to
    /// MessageReceived before SendRequestAndGetResponse returns.
    /// </summary>
    public class Client<TRequest, TResponse>
        where TRequest : struct
        where TResponse : struct
    {
        public delegate void MessageReceivedHandler(TResponse Response, object Context);

        public event MessageReceivedHandler MessageReceived;

        const int CONNECT_TIMEOUT = 5000;

        private string pipeName;
        private NamedPipeClientStream pipe;

        public Client(string PipeName)
        {
            pipeName = PipeName;
        }

        public void ConnectToServer()
        {
            try
            {
                pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                // Waits at most CONNECT_TIMEOUT milliseconds (5000) for the server; on failure the
                // half-created stream is disposed before the error is wrapped.
                pipe.Connect(CONNECT_TIMEOUT);
            }
            catch (Exception ex)
            {
                Close();
                throw new NamedPipeIOException("Cannot connect to pipe " + pipeName, ex);
            }
        }

        public void SendRequestAndGetResponse(TRequest Request, object Context)
        {
            // The pipe is null before ConnectToServer and after any earlier send, since Close
            // clears it.
            if (pipe == null)
                throw new NamedPipeIOException("Pipe " + pipeName + " is not connected", null);

            TResponse response;
            try
            {
                byte[] buffer = ToBytes(Request);
                pipe.Write(buffer, 0, buffer.Length);
                pipe.Flush();

                byte[] answer = new byte[Marshal.SizeOf(typeof(TResponse))];
                int read = 0;
                // Read may return fewer bytes than asked, so the loop keeps reading until the full
                // struct size is reached, e.g. a 12-byte response arriving as 8 then 4 bytes; a
                // zero read means the server closed early.
                while (read < answer.Length)
                {
                    int n = pipe.Read(answer, read, answer.Length - read);
                    if (n <= 0)
                        throw new EndOfStreamException("Pipe " + pipeName + " closed before the whole response was read");
                    read += n;
                }
                response = FromBytes<TResponse>(answer);
            }
            catch (Exception ex)
            {
                throw new NamedPipeIOException("Request over pipe " + pipeName + " failed", ex);
            }
            finally
            {
                // Because the pipe is closed here, the next request needs a new ConnectToServer
                // call.
                Close();
            }

            // The handler runs after the pipe is closed and outside the try, so an exception it
            // throws is not wrapped in NamedPipeIOException.
            if (MessageReceived != null)
                MessageReceived(response, Context);
        }

        private void Close()
        {
            if (pipe != null)
            {
                pipe.Dispose();
                pipe = null;
            }
        }

        /// <summary>
        /// Marshals the struct into a temporary unmanaged buffer and copies it out; the buffer is
        /// freed even if marshalling throws.
        /// </summary>
        public static byte[] ToBytes<T>(T value) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        public static T FromBytes<T>(byte[] bytes) where T : struct
        {
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, ptr, bytes.Length);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
