/*
 * Runs one of three console roles chosen by the arguments: a named server, a client with an ID
 * that connects to a named server, or a WCFCPP endpoint with an ID and a server name. The server
 * and the client get the same handlers from Listen and the same command loop in Run. Run reads
 * standard input until it ends, then calls the given stop action and disposes the service. The cpp
 * role passes the address of a local ErrorCode to each WCFCPP call to read its result, which is
 * why the class is unsafe. An exception escaping a role prints its message and returns 1, and so
 * does an argument list that matches no role.
 */
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using System;
using WcfClient;

namespace SOLLEVO.WCF.Example
{
    /// <summary>
    /// 示例: server NAME | client ID SERVER | cpp ID SERVER，然后逐行读取命令，直到输入结束
    /// </summary>
    internal static unsafe class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                if (args.Length == 2 && args[0] == "server")
                {
                    var server = new ServerService(args[1]);
                    server.RegisterConnector(id => Console.WriteLine($"connected: {id}"));
                    server.RegisterDisconnector(id => Console.WriteLine($"disconnected: {id}"));
                    Listen(server);
                    server.Start();
                    // Run returns only after input ends; server.Stop runs then, followed by
                    // Dispose.
                    return Run(server, server.Stop);
                }
                if (args.Length == 3 && args[0] == "client")
                {
                    var client = new ClientService(args[1]);
                    Listen(client);
                    client.Start(args[2]);
                    return Run(client, () => client.Stop());
                }
                if (args.Length == 3 && args[0] == "cpp")
                {
                    return RunCpp(args[1], args[2]);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error: {ex.Message}");
                return 1;
            }
            // Reached when no role matches, for example "client 7", which has two arguments where
            // three are needed.
            Console.WriteLine("usage: server NAME | client ID SERVER | cpp ID SERVER");
            return 1;
        }

        /// <summary>
        /// 打印收到的通知和广播，并以大写的请求内容答复请求
        /// </summary>
        private static void Listen(ServiceBase service)
        {
            service.RegisterNotifier((source, content) => Console.WriteLine($"{source}: {content}"));
            service.RegisterResponder((source, content) =>
            {
                Console.WriteLine($"{source} asks: {content}");
                // Upper-casing uses the invariant culture, so "hello" is answered as "HELLO"
                // whatever the machine's culture.
                return content.ToUpperInvariant();
            });
        }

        /// <summary>
        /// 执行命令: notify ID TEXT, request ID TEXT, broadcast TEXT
        /// </summary>
        private static int Run(ServiceBase service, Action stop)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line splits into at most three parts: "notify 5 hi there" gives notify, 5
                // and "hi there". A line with too few words makes words[1] or words[2] throw, and
                // the catch below prints the error before the next line is read.
                string[] words = line.Split(new[] { ' ' }, 3);
                try
                {
                    switch (words[0])
                    {
                        case "notify":
                            service.Notify(new RequestMessage(new RequestMessageHeader(words[1]), words[2]));
                            break;
                        case "request":
                            ResponseMessage response = service.Request(new RequestMessage(new RequestMessageHeader(words[1]), words[2]));
                            Console.WriteLine($"{response.Header.Status} {response.Content}");
                            break;
                        case "broadcast":
                            // The text comes from the raw line after the command word and one
                            // space, so "broadcast a b" sends "a b". A bare "broadcast" makes
                            // Substring throw, and the error is printed.
                            service.Broadcast(new RequestMessage(new RequestMessageHeader(BuildinTargetId.AllUser), line.Substring(words[0].Length + 1)));
                            break;
                        default:
                            Console.WriteLine("commands: notify ID TEXT | request ID TEXT | broadcast TEXT");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"error: {ex.Message}");
                }
            }
            // ReadLine returns null at the end of input. An exception from stop or Dispose reaches
            // Main's catch and makes the exit code 1.
            stop();
            service.Dispose();
            return 0;
        }

        /// <summary>
        /// WCFCPP(自动重连)，执行命令: notify TEXT, request TEXT, broadcast TEXT
        /// </summary>
        private static int RunCpp(string id, string serverName)
        {
            var cpp = new WCFCPP(id);
            ErrorCode code;
            cpp.Start(serverName, &code, true);
            Console.WriteLine($"start: {code}");
            // Only ErrorCode.kReserved lets the loop run; any other start code is printed and ends
            // the program with 1.
            if (code != ErrorCode.kReserved)
            {
                return 1;
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 2);
                // A command with no text sends an empty string. This loop has no catch, so an
                // exception from WCFCPP reaches Main and returns 1.
                string text = words.Length > 1 ? words[1] : string.Empty;
                switch (words[0])
                {
                    case "notify":
                        cpp.Notify(text, &code);
                        Console.WriteLine($"notify: {code}");
                        break;
                    case "request":
                        string content = cpp.Request(text, &code);
                        Console.WriteLine($"request: {code} {content}");
                        break;
                    case "broadcast":
                        cpp.Broadcast(text, &code);
                        Console.WriteLine($"broadcast: {code}");
                        break;
                    default:
                        Console.WriteLine("commands: notify TEXT | request TEXT | broadcast TEXT");
                        break;
                }
            }
            cpp.Stop();
            return 0;
        }
    }
}
