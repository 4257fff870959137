/*
 * Hands the StreamDownloader for an update to handlers that run before the update starts.
 */
using System;
using System.Net.Sockets;

namespace ZaldeZo
{
    public class BeforeUpdateEventArgs : EventArgs
    {
        public StreamDownloader UpdateDownloader;

        public BeforeUpdateEventArgs(StreamDownloader updateDownloader)
        {
            this.UpdateDownloader = updateDownloader;
        }
    }
}
