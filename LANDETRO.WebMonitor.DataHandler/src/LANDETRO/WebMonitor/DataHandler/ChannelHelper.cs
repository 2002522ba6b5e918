namespace LANDETRO.WebMonitor.DataHandler
{
    using System;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Remoting.Channels;
    using LANDETRO.WebMonitor.Common;

    public class ChannelHelper
    {
        public static void RegisterChannel(IpcClientChannel ipcCh)
        {
            try
            {
                // Passing false registers the channel without requiring security.
                ChannelServices.RegisterChannel(ipcCh, false);
            }
            catch (Exception ex)
            {
                // most likely the channel was already registered by someone else
                DebugHelper.LogWarning(ex.Message, "");
            }
        }

        public static void UnregisterChannel(IpcClientChannel ipcCh)
        {
            try
            {
                // Failures are swallowed, so unregistering a channel that was never registered is
                // harmless.
                ChannelServices.UnregisterChannel(ipcCh);
            }
            catch (Exception)
            {
                // nothing to worry about but still just for consitency in the client
            }
        }
    }
}
