/*
 * Keeps one TCP socket to a fixed host and port and runs request/answer exchanges over it. Connect
 * replaces any previous socket. SendCommand writes a command's request plus a carriage return and
 * hands the result of a single read to the command's parser. Disconnect closes the socket and sets
 * it to null.
 */
using System;
using System.Net.Sockets;

namespace Inventory.Db
{
    public class Client
    {
        #region Fields


        Socket socket;
        readonly string ip;
        readonly int port;
        #endregion


        #region Constructors


        public Client(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }
        #endregion


        #region Functions


        void SocketInit()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Sends and reads give up after 4000 ms, so a silent server makes the exchange fail
            // rather than hang.
            socket.SendTimeout = 4000;
            socket.ReceiveTimeout = 4000;
        }


        public bool Connect()
        {
            try
            {
                if (socket != null)
                    Disconnect();

                SocketInit();
                socket.Connect(ip, port);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SendCommand(ICommand command)
        {
            string response = string.Empty;

            var request = command.CreateRequest();
            
            request += "\r";
            var arr = App.Config.Enc.GetBytes(request);
            // With no socket the command parses an empty string, which the commands here reject by
            // returning false.
            if (socket == null)
                return command.ParseResponse(response);
            // Locking the socket keeps two threads' requests and answers from interleaving.
            lock (socket)
                try
                {
                    socket.Send(arr);

                    arr = new byte[2000];

                    // A single Receive fills a 2000-byte buffer. GetString decodes the whole
                    // buffer, so trailing zero bytes and line ends are trimmed; any exception
                    // leaves the response empty.
                    socket.Receive(arr);
                    response = App.Config.Enc.GetString(arr).TrimEnd('\0', '\r', '\n');
                }
                catch
                {
                }

            return command.ParseResponse(response);
        }

        public void Disconnect()
        {
            try
            {
                if (socket == null) return;
                // A socket that never connected is closed too, so a failed Connect leaks no handle.
                socket.Close();
                socket = null;
            }
            catch
            {
            }
        }


        /// <summary>
        /// Connected reflects the socket's last operation, not a live check.
        /// </summary>
        public bool IsConnected { get { return socket != null && socket.Connected; } }
        #endregion
    }

}
