using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Explorer.Tests
{
	// The player starts the program through ApplicationAgent; NetworkManager takes the launcher's lines.
	public class StartTests
	{
		[Fact]
		public void SocketRunsScriptsAndMirrorsTheConsole()
		{
			TestProgram.Frames(2);
			Assert.NotNull(Application.Get().mainCamera);

			using (TcpClient client = new TcpClient("127.0.0.1", TestProgram.port))
			{
				NetworkStream stream = client.GetStream();
				byte[] lines = Encoding.UTF8.GetBytes("rcon\nexec Print(40 + 2)\n");
				stream.Write(lines, 0, lines.Length);
				StringBuilder received = new StringBuilder();
				byte[] buffer = new byte[4096];
				// Reads only what is already available, so the frames keep running while the reply
				// arrives.
				TestProgram.FramesUntil(() =>
				{
					while (stream.DataAvailable)
					{
						received.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
					}
					return received.ToString().Contains("42\n");
				});
				// The echo of the sent line has to come before its result.
				Assert.Contains("< Print(40 + 2);\n42\n", received.ToString());

				// `close` ends the connection from the program's side, so no later line is mirrored to it
				byte[] close = Encoding.UTF8.GetBytes("close\n");
				stream.Write(close, 0, close.Length);
				stream.ReadTimeout = 5000;
				// Read returns 0 only once the program closes its side; the timeout makes a
				// connection left open fail after five seconds instead of hanging.
				while (stream.Read(buffer, 0, buffer.Length) > 0)
				{
				}
			}
		}
	}
}
