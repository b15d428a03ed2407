/*
 * Tests the module's server checks: server-name syntax, node lists read from files that
 * environment variables name, whether a TCP service answers, and whether model access was granted.
 * Environment variables and listeners are process-wide, so each test clears the variables it set.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Autodesk.Revit.DB.Collaborate;
using Xunit;

public unsafe class ServerTests
{
    [Fact]
    public void ServerNameMustBeAHostNameOrAddress()
    {
        // A dotted host name passes, while a space or '!' makes the name ill-formed.
        Assert.True(Module1.IsWellFormedServerName(null, Native.String("server-01.example.com")));
        Assert.False(Module1.IsWellFormedServerName(null, Native.String("bad name!")));
    }

    [Fact]
    public void ServerNodesComeFromTheFileTheSettingNames()
    {
        string file = Path.GetTempFileName();
        // The file holds one node per line in file order: a host name, then an IPv4 address.
        File.WriteAllLines(file, new[] { "alpha.example", "10.0.0.7" });
        RevitServerNodeList nodes = default;
        RevitServerNodeList hosts = default;
        try
        {
            Environment.SetEnvironmentVariable("SECURITY_SERVER_NODES", file);
            Environment.SetEnvironmentVariable("SECURITY_HOST_NODES", file);
            // Both lists are read from the same file, so each one holds the same two entries.
            Assert.True(Module1.GetRevitServerNodes(null, &nodes));
            Assert.True(Module1.GetRevitServerHostNodes(null, &hosts));
            Assert.Equal(2, nodes.Count);
            Assert.Equal("alpha.example", new string(Module1.GetAStringChars(&nodes.Items[0])));
            Assert.Equal("10.0.0.7", new string(Module1.GetAStringChars(&hosts.Items[1])));

            Environment.SetEnvironmentVariable("SECURITY_SERVER_NODES", null);
            // With the setting removed there is no file to read, and the call reports false.
            Assert.False(Module1.GetRevitServerNodes(null, &nodes));
        }
        finally
        {
            Environment.SetEnvironmentVariable("SECURITY_HOST_NODES", null);
            File.Delete(file);
        }
    }

    [Fact]
    public void ServiceIsAliveOnlyWhileItsPortListens()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        AString* host = Native.String("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Assert.True(Module1.CheckServiceAlive(host));
        // Once the listener stops, the port refuses connections, so the same address is no longer
        // alive.
        listener.Stop();
        Assert.False(Module1.CheckServiceAlive(host));
        // A name under the reserved .invalid domain never resolves, and that also counts as not
        // alive.
        Assert.False(Module1.CheckServiceAlive(Native.String("no-such-host.invalid")));
        // dotnet test and the test host it starts both run under the name dotnet.
        Assert.True(Module1.IsMultipleRevitAppOpen(null));
    }

    [Fact]
    public void ModelAccessIsTrueOnlyForAGrantedModel()
    {
        GUIDvalue project = new GUIDvalue { Value = Guid.NewGuid() };
        GUIDvalue model = new GUIDvalue { Value = Guid.NewGuid() };
        GUIDvalue other = new GUIDvalue { Value = Guid.NewGuid() };
        GUIDvalue empty = default;
        // Grant records access for one project and model pair, and only that pair returns true.
        SynchronousManagementClientAccess.Grant(project.Value, model.Value);
        Assert.True(Module1.ReturnFalseOnModelAccessDenied(null, &project, &model));
        // A model not granted for the project returns false rather than throwing.
        Assert.False(Module1.ReturnFalseOnModelAccessDenied(null, &project, &other));
        Assert.False(Module1.ReturnFalseOnModelAccessDenied(null, &project, &empty));
    }
}
