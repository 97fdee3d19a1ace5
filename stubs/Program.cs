// A stand-in for the companion window program that BestBridge.ShowGenbun starts, which is not
// part of this project. It has no window: it prints the arguments it was started with and the
// selections it is sent, and serves the ttbpipe2 pipe as the library expects.
using System;
using System.IO.Pipes;

namespace qualalor
{
	class Program
	{
		static void Main(string[] args) {
			Console.WriteLine("TTBGenbun " + string.Join(" ", args));
			// One server for the whole run, so that a client that connects while another is served
			// waits and is served next.
			using (var pipeServer = new NamedPipeServerStream("ttbpipe2", PipeDirection.InOut, 1)) {
				while (true) {
					pipeServer.WaitForConnection();
					var ss = new StreamString(pipeServer);
					string msg = ss.ReadString();
					// The selection: font type, font size, text, paragraph number, and six more.
					string[] fields = msg.Split('\t');
					if (10 == fields.Length) {
						Console.WriteLine("TTBGenbun (" + fields[3] + ") " + fields[2]);
					}
					ss.WriteString("ok");
					if ("close" == msg) {
						return;
					}
					pipeServer.Disconnect();
				}
			}
		}
	}
}
