using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using Obtario.Obex;
using Obtario.Obex.Objects;
using Obtario.Obex.Pdus;

namespace ObexFtpExample
{
    /// <summary>
    /// Runs folder-browsing commands, in one OBEX session, against a server over TCP:
    ///   ObexFtpExample.exe HOST[:PORT] COMMAND...
    /// where each command is one of: put FILE, get NAME FILE, ls, cd NAME, rm NAME.
    /// </summary>
    static class Program
    {
        const int DefaultPort = 650;

        static int Main(string[] args)
        {
            if (args.Length == 0) {
                Console.Error.WriteLine("usage: ObexFtpExample HOST[:PORT] [put FILE | get NAME FILE | ls | cd NAME | rm NAME]...");
                return 2;
            }
            string host = args[0];
            int port = DefaultPort;
            int colon = host.LastIndexOf(':');
            if (colon != -1) {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            using (var client = new TcpClient(host, port))
            using (var session = new ObexClientSession(client.GetStream(), 0xFFFF)) {
                try {
                    session.Connect(ObexConstant.Target.FolderBrowsing);
                    for (int i = 1; i < args.Length; ++i) {
                        switch (args[i]) {
                            case "put":
                                string file = args[++i];
                                using (FileStream source = File.OpenRead(file)) {
                                    session.PutFrom(source, Path.GetFileName(file), null, source.Length);
                                }
                                break;
                            case "get":
                                var headers = new ObexHeaderCollection();
                                headers.Add(ObexHeaderId.Name, args[++i]);
                                using (FileStream destination = File.Create(args[++i])) {
                                    session.GetTo(destination, headers);
                                }
                                break;
                            case "ls":
                                List(session);
                                break;
                            case "cd":
                                session.SetPath(args[++i]);
                                break;
                            case "rm":
                                session.Delete(args[++i]);
                                break;
                            default:
                                Console.Error.WriteLine("Unknown command: " + args[i]);
                                return 2;
                        }
                    }
                } catch (ObexResponseException ex) {
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Prints the current folder's listing, in its order: each folder's name with a slash,
        /// and each file's name.
        /// </summary>
        static void List(ObexClientSession session)
        {
            using (ObexGetStream listing = session.Get(null, "x-obex/folder-listing")) {
                var reader = new XmlTextReader(listing);
                reader.XmlResolver = new ObexXmlResolver();
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "folder") {
                        Console.WriteLine(reader.GetAttribute("name") + "/");
                    } else if (reader.NodeType == XmlNodeType.Element && reader.Name == "file") {
                        Console.WriteLine(reader.GetAttribute("name"));
                    }
                }
            }
        }
    }
}
