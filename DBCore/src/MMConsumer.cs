using System;
using LANDETRO.ML.MiddleMan;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;


namespace DBCore
{
    /// <summary>
    /// Reads web-activity messages from a live queue and a recovery queue, and routes each one to
    /// the request handler or the logging database.
    /// </summary>
    public class MMConsumer
    {
        private const string PROP_NAMESPACE                  = "http://middleman/";
        private const string PROP_REGROOT                    = PROP_NAMESPACE + "Regroot";
        private const string PROP_MIDMANDIR                  = PROP_NAMESPACE + "MidManDir";
        private const string PROP_RXLOGS                     = PROP_NAMESPACE + "RxLogs";
        private const string PROP_RECOVERYLOGS               = PROP_NAMESPACE + "RecoveryLogs";
        private const string PROP_NOOFQUEUES                 = PROP_NAMESPACE + "NumQueues";
        private const string PROP_QNAMEBASE                  = PROP_NAMESPACE + "qname_base";
        private const string PROP_RECOVERYENABLED            = PROP_NAMESPACE + "recovery_enable";
        private const string PROP_QNAMERECOVERY              = PROP_NAMESPACE + "qname_recovery";
        private const string PROP_USEBASEREGROOT             = PROP_NAMESPACE + "UseBaseRegRoot";
        private const string PROP_QNAME_RECOVERY             = PROP_NAMESPACE + "qname_recovery";

        private IMiddleManRx m_pMiddleMan;
        private IMiddleManRxRecovery m_pMiddleManRecovery;
        private ManualResetEvent m_pEvent;
        private ReaderWriterLock m_pStopLock;
        /// <summary>
        /// Used both as the writer-lock wait in Stop and, plus one second, as the join wait for the
        /// reader thread.
        /// </summary>
        private TimeSpan m_pStopTimeout = new TimeSpan(0, 0, 20);
        private Thread m_pThread;
        private bool reportingEnabled;
        private RequestHandler requestHandler = new RequestHandler();

        // CreatePropertyHolder is imported from "propbag.dll"
        [DllImport("propbag.dll", EntryPoint = "CreatePropertyHolder")]
        private static extern uint CreatePropertyHolder(out IPropertyBag pbag);

        // middleman consumer main entry points: Start() and Stop()
        public void Start()
        {
            try
            {
                DebugHelper.LogInfo("Start MMConsumer", "DBCore");

                // Without both receivers the event and lock are never created, so Stop and the
                // worker loops do nothing.
                if (!InitMiddleMan())
                {
                    DebugHelper.LogWarning("Failed to initialize middleman", "DBCore");
                    return;
                }

                // The event and lock must exist before either thread starts, since both threads
                // read m_pEvent and ProcessMessage uses the lock.
                m_pEvent = new ManualResetEvent(false);
                m_pStopLock = new ReaderWriterLock();

                //Start up the two threads (a thread to empty the queues before the server restarts and the other to read entries in MSMQ and save them to the logging database
                Thread thFailedItems = new Thread(new ThreadStart(ProcessFailedItems));
                // The recovery drain and the live reader run at the same time; the live reader
                // does not wait for the recovery queue to empty.
                thFailedItems.Start();
                DebugHelper.LogInfo("ProcessFailed Items started... ", "DBCore");

                // Startup our workerthread
                m_pThread = new Thread(new ThreadStart(ProcessItems));
                m_pThread.Start();
            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        /// <summary>
        /// Stop order: signal the event, take the writer lock so no message is mid-transaction,
        /// unblock the queue wait, join the reader, then uninitialise both receivers.
        /// </summary>
        public void Stop()
        {
            DebugHelper.LogInfo("Stop", "DBCore");
            try
            {
                // if Start has not been called,we don't do anything.
                if (m_pEvent != null)
                {
                     DebugHelper.LogInfo("Signal main thread to stop...", "DBCore");
                    // set the signal event
                    m_pEvent.Set();
                    // Ensure the ProcessItems thread is even out the calling thread
                    // can be either a COMException or ThreadAbortException.
                    m_pStopLock.AcquireWriterLock(m_pStopTimeout);

                    try
                    {
                        // StopWaitOnQueue makes a blocked StartWaitOnQueue return null, which ends
                        // the ProcessItems loop.
                        if (m_pMiddleMan != null)
                        {
                         
                                // middlemanStopWait is only defined on reader interface.
                                // Take care of COM exception that could be thrown due to 
                                // unexpected queuing error.                           
                                m_pMiddleMan.StopWaitOnQueue();
                                
                        }

                        if (m_pThread != null)
                        {
                             // signal the thread to exit the loop gracefully
                            // let thread gracefully exit allowing for reading during transaction to terminate gracefully
                            // wait for up to m_pStopTimeout + 1 (1 sec margin)
                            if (m_pThread.Join(m_pStopTimeout + TimeSpan.FromSeconds(1)))
                            {
                                DebugHelper.LogInfo("Thread Stopped", "DBCore");
                            }
                            else
                            {
                                
                                   DebugHelper.LogInfo("Terminating thread...", "DBCore");
                                m_pThread.Abort();                                
                            }

                          
                       }

                        // Both receivers are uninitialised only after the reader thread has
                        // stopped or been aborted.
                        m_pMiddleMan.Uninit();
                        m_pMiddleManRecovery.Uninit();
                     
                        // If anything above throws, the catch below skips this release and the
                        // writer lock stays held.
                        m_pStopLock.ReleaseWriterLock();

                        DebugHelper.LogInfo("Full Stop", "DBCore");
                    }
                    catch (System.Exception e)
                    {
                        DebugHelper.LogWarning(string.Format("Error: StopWaitOnQueue failed: {0}", e.Message), "DBCore");
                    }
               }

              
                // Runs even when Start never got as far as creating the event.
                if (requestHandler != null)
                {
                    requestHandler.StopCalled();
                }

               
            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }

        }

        // This routine runs on a thread-pool worker for each message received from the
        // main queue, and on the recovery thread for each message in the recovery queue.
        // The content of the message is either handed to the request handler or written
        // into the logging database.
        //
        // Synchronizing with the main thread: the worker holds the reader lock while it
        // accesses the database, so Stop can wait for it by acquiring the writer lock.
        //
        // Added in calls to recieve message transBegin, transAbort(if neccessary) and transCommit.

        private void ProcessMessage(Object msgToProcess)
        {
            
            // Runs on a pool thread for each live message and directly on the recovery thread for
            // recovery items.
            try
            {
                DebugHelper.LogInfo( "ProcessMessage", "DBCore");

                // if the signaled event is set to stop the processing method don't do anything
                // just return
                if (m_pEvent.WaitOne(0, false) == true)
                {
                     DebugHelper.LogInfo("ProcessMessage: stop signaled, exiting", "DBCore");
                    return;
                }

                IMiddleManRxMessage pMessage = msgToProcess as IMiddleManRxMessage;

                // if for any reason the message is not in the desire type,
                // return error.
                if (pMessage == null)
                {
                    DebugHelper.LogWarning("ProcessMessage: Message type is wrong.", "DBCore");
                    return;
                }

                DebugHelper.LogInfo("ProcessMessage: Acquiring reader lock...", "DBCore");

                // Ensure that we synchronized with the main thread so that the connection is not 
                // closed when we sending our SQL statement.
                try
                {
                    // If the writer lock is held for more than one second, this throws and the
                    // message is dropped without any transaction call.
                    m_pStopLock.AcquireReaderLock(TimeSpan.FromSeconds(1));

                    try
                    {
                        // Added in calls to recieve Message Begin, Abort and Commit

                        pMessage.ReceiveTransBegin();

                        DebugHelper.LogInfo("ProcessMessage: Transaction started", "DBCore");

                        // iterate through all the items of the message
                        IMiddleManPropertyBagEnum pMessageEnum = pMessage as IMiddleManPropertyBagEnum;
                        // Reset before reading so the enumeration starts from the first property.
                        pMessageEnum.Reset();

                        // Loop and collect the values of this message
                        Hashtable htMessageValues = new Hashtable();
                        while (true)
                        {
                            string sName = "";
                            object obj;

                            pMessageEnum.Next(out sName, out obj);
                            // An empty or blank name ends the enumeration; Next is expected to
                            // return one that way after the last property.
                            if (sName.Trim().Length == 0)
                                break;

                            // Hashtable.Add throws on a repeated name, which sends the message to
                            // the abort path in the outer catch.
                            htMessageValues.Add(sName, obj);

                           
                        }

                        // if the specified transaction is a request at that point we check if data is cached in RequestHandler class
                        if (System.Convert.ToInt16(htMessageValues["AccessFlag"]) == 1)
                        {
                            // check if the cached request is invalid then abort
                            if (requestHandler.RecieveRequest(htMessageValues) == false)
                            {
                                try
                                {
                                    DebugHelper.LogWarning("ProcessMessage: Sending request to cache failed.", "DBCore");
                                    // After this abort, the commit below is skipped.
                                    pMessage.ReceiveTransAbort(1);
                                    DebugHelper.LogInfo("ProcessMessage: aborting MSMQ Transaction... OK", "DBCore");
                                }
                                catch (System.Exception e)
                                {
                                    DebugHelper.LogError(e, "DBCore");
                                }
                                return;
                            }
                        }
                        else
                        // write to the database
                        {
                            // The writer is disposed whether the write succeeded
                            // or not.
                            using (DBWriter dbw = new DBWriter(htMessageValues))
                            {

                                if (dbw.WritePropBagToDB() == false)
                                {
                                    try
                                    {
                                        DebugHelper.LogWarning( "ProcessMessage: Error writing to logging DB, aborting MSMQ Transaction", "DBCore");
                                        pMessage.ReceiveTransAbort(1);
                                        DebugHelper.LogInfo("ProcessMessage: aborting MSMQ Transaction... OK", "DBCore");

                                    }
                                    catch (System.Exception e)
                                    {
                                        DebugHelper.LogError(e, "DBCore");
                                    }
                                    return;
                                }

                            }
                        }

                        pMessage.ReceiveTransCommit();
                      

                    }
                    catch (System.Exception e)
                    {
                        DebugHelper.LogError(e, "DBCore");

                        try
                        {
                           DebugHelper.LogInfo("ProcessMessage: aborting MSMQ Transaction...", "DBCore");
                            pMessage.ReceiveTransAbort(1);
                            DebugHelper.LogInfo("ProcessMessage: aborting MSMQ Transaction... OK", "DBCore");

                        }
                        catch
                        {
                            // Logs the original error, not the one thrown by the abort.
                            DebugHelper.LogError(e, "DBCore");
                        }
                    }
                    finally
                    {

                        // Released on every path once acquired, so Stop can take the writer lock.
                        m_pStopLock.ReleaseReaderLock();
                    }
                }
                catch (System.Exception e)
                {
                    DebugHelper.LogWarning("ProcessMessage: AcquireReaderLock Error", "DBCore");
                    DebugHelper.LogError(e, "DBCore");
                }
                
            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
            
        }

        /// <summary>
        /// Live-queue reader; runs until the event is set, a null message arrives, or a non-COM
        /// exception occurs.
        /// </summary>
        private void ProcessItems()
        {
            DebugHelper.LogInfo("Starting ProcessItems...", "DBCore");
            
            if (m_pEvent != null)
            {
                while (m_pEvent.WaitOne(0, false) == false)
                {
                    IMiddleManRxMessage pMessage = null;

                    try
                    {
                        // Catch exception and abort processing, allowing MMConsumer to terminate
                        // on controlled manner.
                        pMessage = m_pMiddleMan.StartWaitOnQueue();
                        if (pMessage == null)
                        {
                            // the only way we get null and no exception is when WaitOnQueue is
                            // unblocked by GFIWMGrry, in this case we routinely exit the loop
                            DebugHelper.LogInfo( "ProcessItems: StopWaitOnQueus detected.", "DBCore");

                            break;
                        }

                        // put job on worker queue
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessMessage),
                            pMessage);
                    }
                    catch (COMException COMexception)
                    {
                        DebugHelper.LogError(COMexception, "DBCore");
                    }
                    catch (System.Exception e)
                    {
                        DebugHelper.LogError(e, "DBCore");
                        break;
                    }

                    // Note: Message clean up is left to MiddleMan.

                }
            }

            DebugHelper.LogInfo("ProcessItems close", "DBCore");
        }

        /// <summary>
        /// Drains the recovery queue once and then returns; unlike the live reader, any error ends
        /// the drain.
        /// </summary>
        private void ProcessFailedItems()
        {
            //first read MSMQ for any failed items and write them 
            DebugHelper.LogInfo("ProcessFailedItems", "DBCore");
            
            if (m_pEvent != null)
            {
                try
                {
                    DebugHelper.LogInfo("ProcessFailedItems: Resetting the recovery queue retriever...", "DBCore");

                    // Reset first so GetNext starts from the beginning of the recovery queue.
                    m_pMiddleManRecovery.Reset();
                    DebugHelper.LogInfo("ProcessFailedItems: starting loop...", "DBCore");

                    while (m_pEvent.WaitOne(0, false) == false)
                    {
                        try
                        {
                            
                            IMiddleManRxMessage pMessage = m_pMiddleManRecovery.GetNext();
                            if (pMessage == null)
                            {
                                DebugHelper.LogInfo("ProcessFailedItems: No more items inside the recovery queue exiting...", "DBCore");
                                break;
                            }

                            DebugHelper.LogInfo("ProcessFailedItems: Processing Message", "DBCore");
                            // Runs on this thread, so recovery items are handled one at a time.
                            ProcessMessage(pMessage);

                            DebugHelper.LogInfo("ProcessFailedItems: Processing Message... DONE", "DBCore");
                        }
                        catch (COMException COMexception)
                        {
                            DebugHelper.LogError(COMexception, "DBCore");

                            break;
                        }
                        catch (System.Exception e)
                        {
                            DebugHelper.LogError(e, "DBCore");
                            break;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    DebugHelper.LogWarning("ERROR during ProcessFailedItems...", "DBCore");
                    DebugHelper.LogError(e, "DBCore");
                }
            }
        }


        // IMM specific initialization
        protected bool InitMiddleMan()
        {
            bool initOK = false;

            try
            {
                IPropertyBag bagrx;
                uint hr = CreatePropertyHolder(out bagrx);
                // A nonzero result is an HRESULT failure code, logged in decimal.
                if (hr != 0)
                {
                    DebugHelper.LogWarning( String.Format("Failed to create Receiver property bag: {0}", hr), "DBCore");
                    return false;
                }

                // Initialize the Receiver instance that gets data from the CF
                object oRegroot = "SOFTWARE\\LANDETRO\\WebMonitor";
                object oMidManDir = "";
                object oRxLogs = "MMReceiver";
                object oNoOfQueues = 5;
                object oQNamebase = "GFIWMonMidQueue";
                object oRecoveryEnabled = true;
                object oUseBaseRegRoot = true;

                // CreateSubKey opens the key or creates it, so the fallback branch is reached only
                // when it returns null.
                RegistryKey wmWebKeyRoot = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                if (wmWebKeyRoot == null)
                {
                    // something wrong so we set the default value
                    DebugHelper.LogWarning("RegistryKey with path is null setting to default value...", "DBCore");
                    oMidManDir = "WMonMiddleQueue";
                }
                else
                {
                    // A missing Path value converts to an empty string, giving the relative
                    // "\MiddleQueue".
                    oMidManDir = System.Convert.ToString(wmWebKeyRoot.GetValue("Path")) + @"\MiddleQueue";
                }
                // Runs even when the key is null; the exception that follows is caught below and
                // init fails.
                wmWebKeyRoot.Close();

                // write the property bag to the main queue
                bagrx.Write(PROP_REGROOT, ref oRegroot);
                bagrx.Write(PROP_USEBASEREGROOT, ref oUseBaseRegRoot);
                bagrx.Write(PROP_MIDMANDIR, ref oMidManDir);
                bagrx.Write(PROP_RXLOGS, ref oRxLogs);
                bagrx.Write(PROP_NOOFQUEUES, ref oNoOfQueues);
                bagrx.Write(PROP_QNAMEBASE, ref oQNamebase);
                bagrx.Write(PROP_RECOVERYENABLED, ref oRecoveryEnabled);

                m_pMiddleMan = new MiddleManRxClass();
                m_pMiddleMan.Init(bagrx);

                DebugHelper.LogInfo( "Initializializing MiddleMan... OK", "DBCore");

                //create a property bag for the recovery queue 
                hr = CreatePropertyHolder(out bagrx);
                if (hr != 0)
                {
                    DebugHelper.LogWarning( String.Format("Failed to create Recovery property bag: {0}", hr), "DBCore");
                    return false;
                }

                object oRecoveryRxLogs = "MMRecovery";

                // The recovery bag sets no queue count, recovery flag or RxLogs, and names its log
                // through RecoveryLogs.
                bagrx.Write(PROP_REGROOT, ref oRegroot);
                bagrx.Write(PROP_MIDMANDIR, ref oMidManDir);
                bagrx.Write(PROP_USEBASEREGROOT, ref oUseBaseRegRoot);
                bagrx.Write(PROP_RECOVERYLOGS, ref oRecoveryRxLogs);
                bagrx.Write(PROP_QNAMEBASE, ref oQNamebase);
                

                m_pMiddleManRecovery = new MiddleManRxRecoveryClass();
                m_pMiddleManRecovery.Init(bagrx);

                DebugHelper.LogInfo("Initializializing MiddleManRecovery... OK", "DBCore");

                initOK = true;
            }
            catch (COMException COMException)
            {
                DebugHelper.LogError(COMException, "DBCore");

                initOK = false;
            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
                initOK = false;
            }

            return initOK;

        }

    }
}
