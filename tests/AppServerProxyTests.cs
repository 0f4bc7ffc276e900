namespace Tests
{
	using System.Net;
	using System.Net.Sockets;
	using ProxyBridge;
	using Xunit;

	public class AppServerProxyTests
	{
		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void ProgramLoginWithoutServerReturnsZeroAndTheTransportError()
		{
			AppServerProxy proxy = new AppServerProxy();
			proxy.Set_Appserver("127.0.0.1:" + FreePort(), "AppServer");
			object dataOut;
			string error;
			Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
			Assert.Contains("refused", error);
			proxy.Dispose();
		}
	}
}
