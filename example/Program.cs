// Plays the host application: builds the native objects and calls the module's functions with them.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.RS.Common.ClientServer.PermissionSource;

internal static unsafe class Program
{
    private static int Main(string[] args)
    {
        // Needs the folder and at least one server name. With fewer arguments it prints usage and
        // exits with 2.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <folder> <server-name>...");
            return 2;
        }
        UserTable users = new UserTable();
        for (int i = 1; i < args.Length; i++)
        {
            AString name = NativeString(args[i]);
            Console.WriteLine($"{args[i]}: well-formed {Module1.IsWellFormedServerName(null, &name)}, service alive {Module1.CheckServiceAlive(&name)}");
            // Ids follow argument positions, so the first server name becomes user 1. The short
            // cast wraps once there are more than 32767 names.
            users.Users[(short)i] = args[i];
        }

        RevitServerNodeList nodes = default;
        // The node list is read and printed only when the call reports success.
        if (Module1.GetRevitServerNodes(null, &nodes))
        {
            for (int i = 0; i < nodes.Count; i++)
                Console.WriteLine("server node: " + new string(Module1.GetAStringChars(&nodes.Items[i])));
        }
        else
        {
            Console.WriteLine("no server nodes set (SECURITY_SERVER_NODES)");
        }

        // The table is written to users.json in the given folder and read back with the same
        // format version.
        AString path = NativeString(Path.Combine(args[0], "users.json"));
        PermissionsFormatVersion version = new PermissionsFormatVersion(1);
        Module1.WriteUserTable(&path, users, version);
        foreach (KeyValuePair<short, string> user in Module1.ReadUserTable(&path, version).Users)
            Console.WriteLine($"user {user.Key}: {user.Value}");
        return 0;
    }

    /// <summary>
    /// Appends to a zeroed AString, whose null pointer is the empty string. The returned copy
    /// shares the appended buffer.
    /// </summary>
    private static AString NativeString(string text)
    {
        AString native = default;
        Module1.AppendStringContent(&native, text);
        return native;
    }
}
