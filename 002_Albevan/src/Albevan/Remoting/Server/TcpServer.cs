using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Albevan.Remoting.Server
{
    /// <summary>
    /// Serves requests from local processes over TCP. A request is "COMMAND|param" ended by "\0";
    /// the reply is the path of a temp file holding the result, also ended by "\0".
    /// </summary>
    public class TcpServer
    {
        private ServerFunctions serverFunctions = new ServerFunctions();

        public void Start()
        {
            // Runs the listener on a thread-pool thread and returns at once.
            listenerStart ls = new listenerStart(StartListener);
            ls.BeginInvoke(null, null);
        }

        private delegate void listenerStart();

        private void StartListener()
        {
            TcpListener server = null;
            try
            {
                // Set the TcpListener on port 5005.
                Int32 port = 5005;
                // Bound to loopback only, so only processes on this machine can connect.
                IPAddress host = IPAddress.Parse("127.0.0.1");

                server = new TcpListener(host, port);

                // Start listening for client requests.
                server.Start();

                // Buffer for reading data
                Byte[] bytes = new Byte[256];
                string data = null;

                // Enter the listening loop.
                while (true)
                {
                    Console.Write("Waiting for a connection... ");

                    // Perform a blocking call to accept requests.
                    TcpClient client = server.AcceptTcpClient();
                    Console.WriteLine("Connected!");

                    try
                    {
                        data = null;

                        // Get a stream object for reading and writing
                        NetworkStream stream = client.GetStream();

                        int i;
                        // One request is answered per connection: after a reply the last chunk
                        // still holds the terminator, so the loop ends at the next read, which
                        // waits for the client to send or close.
                        string totalData = string.Empty;
                        System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                        // Sized for the most characters a full 256-byte buffer can decode to.
                        char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(bytes.Length)];
                    
                        // Loop to receive all the data sent by the client.
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0 && (data == null || data.IndexOf("\0") < 0))
                        {
                            // Translate data bytes to a UTF-8 string; the decoder keeps the first
                            // bytes of a character that a read splits until the rest arrive.
                            data = new string(chars, 0, decoder.GetChars(bytes, 0, i, chars, 0));
                            Console.WriteLine("\r\nReceived: {0}", data);

                            if (data.IndexOf("\0") < 0)
                            {
                                totalData = totalData + data;
                                continue;
                            }

                            // Anything after the terminator in the same chunk is dropped.
                            totalData = totalData + data.Substring(0, data.IndexOf("\0"));
                        
                            string results = ProcessRequest(totalData);

                            // put the whole data in a temp file
                            string filePath = System.IO.Path.GetTempFileName();
                            // The socket carries only the path; the client reads the result from
                            // this file.
                            System.IO.File.WriteAllText(filePath, results);
                        
                            // Process the data sent by the client - return the name of the temp file.
                            byte[] msg = System.Text.Encoding.UTF8.GetBytes(filePath + "\0");
                            totalData = string.Empty;

                            // Send back a response.
                            stream.Write(msg, 0, msg.Length);
                            Console.WriteLine("\r\nSent: {0}\r\n", System.Text.Encoding.UTF8.GetString(msg));
                        }
                    }
                    catch (Exception e)
                    {
                        // A request that fails ends its own connection, and the listener goes on.
                        Console.WriteLine("Request failed: {0}", e);
                    }
                    finally
                    {
                        // Shutdown and end connection
                        client.Close();
                    }
                }

            }
            catch (SocketException e)
            {
                // Raised, for example, when the port is already in use; the listener stops and a
                // new one is started below.
                Console.WriteLine("SocketException: {0}", e);
            }
            finally
            {
                // Stop listening for new clients.
                server.Stop();
            }
            
            // just go around again for our next caller, on a new call so the stack does not grow
            Start();
        }

        private string ProcessRequest(string results)
        {
            Console.WriteLine("Processing request: {0}", results);

            // A request with no '|' makes Substring throw, and the connection ends without a
            // reply. param keeps everything after the first '|', further bars included.
            string command = results.Substring(0, results.IndexOf('|'));
            string param = results.Substring(results.IndexOf('|') + 1);

            // Process command and param
            switch (command)
            {
                case "GETMENUS":
                {
                    Dictionary<string, ContextMenuAttribute> menus = serverFunctions.GetMenus(param);
                    List<string> menustrings = new List<string>();
                    foreach (KeyValuePair<string, ContextMenuAttribute> i in menus)
                    {
                        // return format: <menu1name>|<menu2name>|...
                        menustrings.Add((i.Value.Disabled? "_":string.Empty) + i.Value.Text);
                    }

                    return string.Join("|", menustrings.ToArray());
                }

                case "CALLMENU":
                {
                    // parameter format: <menu index #>|<usage>
                    // return format: empty string
                    string menu = param.Substring(0, param.IndexOf('|'));
                    string usage = param.Substring(param.IndexOf('|') + 1);
                    int index = 0;
                    // An index that doesn't parse becomes 0 and runs menu 0. The reply is the
                    // empty string from the end of the method.
                    int.TryParse(menu, out index);
                    serverFunctions.RunMenuCommand(index, usage, ContextMenuUsage.ExplorerOnly);

                    break;
                }

                case "GETCOLDATA":
                {
                    // param format: <col index #>|<filename>
                    // return format: <field data>
                    string index = param.Substring(0, param.IndexOf('|'));
                    string filename = param.Substring(param.IndexOf('|') + 1);
                    int columnNumber = 0;
                    // A column number that doesn't parse becomes 0.
                    int.TryParse(index, out columnNumber);
                    string retString = serverFunctions.GetColData(columnNumber, filename);

                    return retString;
                }

                case "GETFILEINFOS":
                {
                    // param format: <filename>
                    
                    string filename = param;
                    
                    string retString = serverFunctions.GetFileInfos(filename);
                    return retString;
                }

                case "GETICONSTATUS":
                {
                    // param format: <path>|<overlay type>
                    string path = param.Substring(0, param.IndexOf('|'));
                    string overlaytype = param.Substring(param.IndexOf('|') + 1);
                    string retString = serverFunctions.GetFilesForOverlayType(path, overlaytype);

                    return retString;
                }
                
                case "GETLIZARDSTATUS":
                {
                    string path = param;
                    // A trailing backslash is trimmed and a file path is replaced by its folder,
                    // so the meta folder is always looked up for a folder path.
                    if (path.EndsWith("\\"))
                        path = path.Substring(0, path.Length - 1);

                    if (System.IO.File.Exists(path))
                        path = System.IO.Path.GetDirectoryName(path);

                    string retString = "FALSE";
                    if (System.IO.Directory.Exists(Albevan.Remoting.TeamFoundation.ServerConnections.GetConnectionForPath(path).GetMetaFolder(path)))
                        retString = "TRUE";

                    return retString;
                }
            }

            // Unknown commands and CALLMENU reply with an empty result, still written to a temp
            // file.
            return string.Empty;
        }
    }
}
