// Stand-in for the proxy engine's MiddleMan queue library (LANDETRO.ML.MiddleMan), with only the
// types and members DBCore's MMConsumer calls. Queued messages are files under the bag's
// MidManDir: one folder per queue, "<qname_base>0" .. "<qname_base><NumQueues-1>", and the recovery
// queue "<qname_recovery>" (default "<qname_base>Recovery"). A message is one "*.msg" file of
// UTF-8 lines "Name<TAB>TypeCode<TAB>Value" (TypeCode a System.TypeCode name, the value in the
// invariant culture); a writer writes "*.tmp" and renames it to "*.msg". Files are taken in name
// order. Commit deletes the file; abort keeps it: a live message moves to the recovery queue (when
// recovery_enable is set, else it stays where it is), a recovery message stays in place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace LANDETRO.ML.MiddleMan
{
    /// <summary>
    /// The OLE property bag that propbag's CreatePropertyHolder hands out (a native COM object).
    /// </summary>
    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        [PreserveSig]
        int Read([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVar, IntPtr pErrorLog);

        void Write([MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] ref object pVar);
    }

    public interface IMiddleManRxMessage
    {
        void ReceiveTransBegin();
        void ReceiveTransAbort(int flags);
        void ReceiveTransCommit();
    }

    public interface IMiddleManPropertyBagEnum
    {
        void Reset();
        void Next(out string name, out object value);
    }

    public interface IMiddleManRx
    {
        void Init(IPropertyBag bag);
        IMiddleManRxMessage StartWaitOnQueue();
        void StopWaitOnQueue();
        void Uninit();
    }

    public interface IMiddleManRxRecovery
    {
        void Init(IPropertyBag bag);
        void Reset();
        IMiddleManRxMessage GetNext();
        void Uninit();
    }

    /// <summary>
    /// Live receiver: hands out the queued messages of all its queues, one at a time.
    /// </summary>
    public class MiddleManRxClass : IMiddleManRx
    {
        private const int PollMilliseconds = 200;
        private string[] queues = new string[0];
        private string recoveryQueue;
        private bool recoveryEnabled;
        // Files handed out and not yet committed or aborted; they are not handed out again.
        private readonly HashSet<string> taken = new HashSet<string>(StringComparer.Ordinal);
        private readonly ManualResetEvent stopWait = new ManualResetEvent(false);

        public void Init(IPropertyBag bag)
        {
            string dir = QueueBag.Text(bag, "MidManDir");
            string qname = QueueBag.Text(bag, "qname_base");
            int count = Convert.ToInt32(QueueBag.Value(bag, "NumQueues") ?? 1);
            queues = Enumerable.Range(0, count).Select(i => QueueBag.Folder(dir, qname + i)).ToArray();
            recoveryQueue = QueueBag.RecoveryFolder(bag, dir, qname);
            recoveryEnabled = Convert.ToBoolean(QueueBag.Value(bag, "recovery_enable") ?? false);
            lock (taken) taken.Clear();
            stopWait.Reset();
        }

        /// <summary>
        /// Blocks until a message is queued; returns null once StopWaitOnQueue is called.
        /// </summary>
        public IMiddleManRxMessage StartWaitOnQueue()
        {
            do
            {
                lock (taken)
                {
                    foreach (string queue in queues)
                    {
                        foreach (string file in QueueBag.Messages(queue))
                        {
                            if (taken.Contains(file)) continue;
                            MiddleManMessage message = MiddleManMessage.Load(file, this);
                            if (message == null) continue;
                            taken.Add(file);
                            if (message.Properties != null) return message;
                        }
                    }
                }
            }
            while (!stopWait.WaitOne(PollMilliseconds));
            return null;
        }

        public void StopWaitOnQueue()
        {
            stopWait.Set();
        }

        public void Uninit()
        {
            stopWait.Set();
            lock (taken) taken.Clear();
        }

        internal void Finish(MiddleManMessage message, bool commit)
        {
            if (commit)
                File.Delete(message.File);
            else if (recoveryEnabled)
                File.Move(message.File, Path.Combine(recoveryQueue, Path.GetFileName(message.File)));
            else
                return; // kept in its queue and not handed out again until the next Init
            lock (taken) taken.Remove(message.File);
        }
    }

    /// <summary>
    /// Recovery receiver: Reset lists the recovery queue, GetNext walks that list once.
    /// </summary>
    public class MiddleManRxRecoveryClass : IMiddleManRxRecovery
    {
        private string queue;
        private Queue<string> pending = new Queue<string>();

        public void Init(IPropertyBag bag)
        {
            queue = QueueBag.RecoveryFolder(bag, QueueBag.Text(bag, "MidManDir"), QueueBag.Text(bag, "qname_base"));
        }

        public void Reset()
        {
            pending = new Queue<string>(QueueBag.Messages(queue));
        }

        public IMiddleManRxMessage GetNext()
        {
            while (pending.Count > 0)
            {
                MiddleManMessage message = MiddleManMessage.Load(pending.Dequeue(), null);
                if (message != null && message.Properties != null) return message;
            }
            return null;
        }

        public void Uninit()
        {
            pending.Clear();
        }
    }

    /// <summary>
    /// One queued message: its properties in file order and its receive transaction.
    /// </summary>
    internal class MiddleManMessage : IMiddleManRxMessage, IMiddleManPropertyBagEnum
    {
        internal readonly string File;
        // Null when the file is not in the message format; such a file is skipped and left alone.
        internal List<KeyValuePair<string, object>> Properties;
        private readonly MiddleManRxClass owner;
        private int position;
        private bool inTransaction;

        private MiddleManMessage(string file, MiddleManRxClass owner)
        {
            File = file;
            this.owner = owner;
        }

        /// <summary>
        /// Null when the file cannot be read now (gone or still being written).
        /// </summary>
        internal static MiddleManMessage Load(string file, MiddleManRxClass owner)
        {
            MiddleManMessage message = new MiddleManMessage(file, owner);
            string[] lines;
            try
            {
                lines = System.IO.File.ReadAllLines(file, System.Text.Encoding.UTF8);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            try
            {
                message.Properties = new List<KeyValuePair<string, object>>();
                foreach (string line in lines.Where(l => l.Trim().Length > 0))
                {
                    string[] parts = line.Split(new[] { '\t' }, 3);
                    TypeCode type = (TypeCode)Enum.Parse(typeof(TypeCode), parts[1], true);
                    object value = Convert.ChangeType(parts[2], type, CultureInfo.InvariantCulture);
                    message.Properties.Add(new KeyValuePair<string, object>(parts[0], value));
                }
            }
            catch (Exception)
            {
                message.Properties = null;
            }
            return message;
        }

        public void ReceiveTransBegin()
        {
            inTransaction = true;
        }

        public void ReceiveTransAbort(int flags)
        {
            if (!inTransaction) return;
            inTransaction = false;
            if (owner != null) owner.Finish(this, false);
        }

        public void ReceiveTransCommit()
        {
            if (!inTransaction) return;
            inTransaction = false;
            if (owner != null) owner.Finish(this, true);
            else System.IO.File.Delete(File);
        }

        public void Reset()
        {
            position = 0;
        }

        /// <summary>
        /// After the last property the name is empty and the value null.
        /// </summary>
        public void Next(out string name, out object value)
        {
            if (position < Properties.Count)
            {
                name = Properties[position].Key;
                value = Properties[position].Value;
                position++;
            }
            else
            {
                name = "";
                value = null;
            }
        }
    }

    /// <summary>
    /// Reads the queue settings from the property bag and lists queue folders.
    /// </summary>
    internal static class QueueBag
    {
        private const string Namespace = "http://middleman/";

        internal static object Value(IPropertyBag bag, string name)
        {
            object value;
            return bag.Read(Namespace + name, out value, IntPtr.Zero) == 0 ? value : null;
        }

        internal static string Text(IPropertyBag bag, string name)
        {
            return Convert.ToString(Value(bag, name));
        }

        internal static string RecoveryFolder(IPropertyBag bag, string dir, string qname)
        {
            string name = Text(bag, "qname_recovery");
            return Folder(dir, name.Length > 0 ? name : qname + "Recovery");
        }

        internal static string Folder(string dir, string name)
        {
            string folder = Path.Combine(dir, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static IEnumerable<string> Messages(string folder)
        {
            return Directory.GetFiles(folder, "*.msg").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);
        }
    }
}
