// Stands in for the server storage client library: the write records, the service check over
// TCP, the server node lists read from files that settings name, and the client types.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;

namespace DataStorageClient
{
    public class ModelServiceClient { }

    // The storage client's own name for a model write record.
    public class WriteDataRecord : ModelWriteDataRecord
    {
        public WriteDataRecord(ModelDataResourceId resourceId, string localFilePath, string dataFileName, ModelDataResourceWriteAction action)
            : base(resourceId, localFilePath, dataFileName, action)
        {
        }
    }

    public static class DataStorageDataClient
    {
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);

        // True when a TCP connection to host[:port] (port 80 when none is given) opens in time.
        public static bool IsServiceAlive(string host)
        {
            string name = host;
            int port = 80;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && colon == host.IndexOf(':'))
            {
                name = host.Substring(0, colon);
                port = int.Parse(host.Substring(colon + 1));
            }
            IPAddress[] addresses = Dns.GetHostAddresses(name);
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(addresses, port).Wait(ConnectTimeout);
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        public static bool MultipleRevitApplicationsAreOpen()
        {
            using (Process current = Process.GetCurrentProcess())
                return Process.GetProcessesByName(current.ProcessName).Length > 1;
        }
    }

    public static class ServerInfo
    {
        public static bool RevitServerNodes(ref ArrayList nodes)
        {
            return ReadNodes("SECURITY_SERVER_NODES", ref nodes);
        }

        public static bool RevitServerHostNodes(ref ArrayList nodes)
        {
            return ReadNodes("SECURITY_HOST_NODES", ref nodes);
        }

        // The setting names a text file with one node a line.
        private static bool ReadNodes(string setting, ref ArrayList nodes)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            nodes = new ArrayList();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0)
                    nodes.Add(line.Trim());
            }
            return true;
        }
    }
}

namespace DataStorageServices
{
    public class CentralLockedCallBackWrapper { }
}
