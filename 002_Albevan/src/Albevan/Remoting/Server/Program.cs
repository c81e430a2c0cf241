using System.Threading;

namespace Albevan.Remoting.Server
{
    static class Program
    {
        /// <summary>
        /// Starts the command server for the shell extension; it listens until the process ends.
        /// </summary>
        static void Main()
        {
            new TcpServer().Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
