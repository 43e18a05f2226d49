/*
 * Appends timestamped diagnostic lines to log.txt, opened by relative path, so it lands in the
 * process's current directory. Each line is tagged with the calling method's type, name and source
 * line. WriteNetworkInfoToFile builds a text block describing every network adapter and passes it
 * to WriteToFile. It also passes its own caller's frame, so that the entry is attributed to the
 * method that asked for the dump.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace RenvaRen.Util
{
    internal class DebugLog
    {
        public static void WriteToFile(string text="", StackFrame sf=null)
        {
            if (sf == null)
                sf = new StackFrame(1, true);

            var nowTime = DateTime.Now.ToString("HH:mm:ss.fff");
            var info = string.Format("{0} {1}.{2} [Line {3}] {4}", nowTime, sf.GetMethod().DeclaringType,
                sf.GetMethod().Name, sf.GetFileLineNumber(), text);
            // Opens in append mode and creates the file if it is missing. The writer is opened and
            // closed on every call, so each entry is flushed before the method returns.
            using (var sw = new StreamWriter("log.txt", true))
            {
                sw.WriteLine(info);
            }
        }

        internal static void WriteNetworkInfoToFile()
        {
            // Captured here rather than inside WriteToFile. Otherwise the log would name
            // WriteNetworkInfoToFile instead of its caller.
            var sf = new StackFrame(1, true);
            var sb = new StringBuilder();
            var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in allNetworkInterfaces)
            {
                var properties = adapter.GetIPProperties(); // .NET 2.0 以降
                sb.AppendLine();
                sb.AppendLine(@"-----------------------------------");
                sb.AppendLine(@"名称       : " + adapter.Name);
                sb.AppendLine(@"説明       : " + adapter.Description);
                sb.AppendLine(@"I/F種類    : " + adapter.NetworkInterfaceType.ToString());
                // Speed is in bits per second and is divided with integer division. For example,
                // 1,000,000,000 prints as 1000Mbps, and any speed under 1,000,000 prints as 0Mbps.
                sb.AppendLine(@"最大速度   : " + (adapter.Speed / 1000000).ToString() + "Mbps");
                sb.AppendLine(@"macアドレス: " + adapter.GetPhysicalAddress().ToString());
                sb.AppendLine(@"接続状態   : " + adapter.OperationalStatus.ToString());
                if (properties.UnicastAddresses.Count > 0)
                {
                    foreach (var ipAddress in properties.UnicastAddresses)
                    {
                        sb.AppendLine(@"IPアドレス : " + ipAddress.Address.ToString());
                    }
                }
                else
                {
                    sb.AppendLine(@"IPアドレス : none");
                }
            }
            // The closing separator is written only when at least one adapter was listed. Each
            // adapter block opens with its own separator.
            if (allNetworkInterfaces.Any())
            {
                sb.AppendLine(@"-----------------------------------");
            }
            WriteToFile(sb.ToString(), sf);
        }
    }
}
