using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace CommunityBackend.Tests
{
    /// <summary>
    /// Runs the stand-in SMS gateway (stubs/sms-gateway.py) on 127.0.0.1:8091 for a test class, and
    /// reads the identify codes it receives from its outbox.
    /// </summary>
    public sealed class SmsGateway : IDisposable
    {
        readonly string outbox = Path.Combine(WebHost.Root, "sms-outbox.txt");
        readonly Process gateway;

        public SmsGateway()
        {
            File.Delete(outbox);
            gateway = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\" 8091", Path.Combine(WebHost.Repo, "stubs/sms-gateway.py"), outbox)) { UseShellExecute = false });
            for (int i = 0; i < 50; i++)
            {
                try { using (new TcpClient("127.0.0.1", 8091)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// The code of the last message sent to the phone.
        /// </summary>
        public string LastCode(string phonenum)
        {
            var line = File.ReadAllLines(outbox).Last(l => l.StartsWith(phonenum + " "));
            return Regex.Match(line.Substring(phonenum.Length), "[0-9]{6}").Value;
        }

        public void Dispose()
        {
            gateway.Kill();
            gateway.WaitForExit();
        }
    }
}
