// Stand-in for the application server: hosts AppServerService, so that the proxy's calls can run
// where the real server can't be had.
namespace AppServer
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using ProxyBridge.ServiceReference;

	public static class Program
	{
		/// <summary>
		/// Usage: AppServer.exe HOST:PORT SERVICE USER:PASSWORD... Runs until standard input ends.
		/// </summary>
		public static int Main(string[] args)
		{
			Dictionary<string, string> users = new Dictionary<string, string>();
			for (int i = 2; i < args.Length; i++)
			{
				int colon = args[i].IndexOf(':');
				users[args[i].Substring(0, colon)] = args[i].Substring(colon + 1);
			}
			ServiceHost host = Start(args[0], args[1], users);
			Console.WriteLine(host.Description.Endpoints[0].Address.Uri);
			while (Console.In.ReadLine() != null)
			{
			}
			host.Close();
			return 0;
		}

		/// <summary>
		/// Hosts the service at net.tcp://{hostPort}/{service}, with the given users and passwords.
		/// </summary>
		public static ServiceHost Start(string hostPort, string service, IDictionary<string, string> users)
		{
			AppServerService.Users = users;
			ServiceHost host = new ServiceHost(typeof(AppServerService));
			host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None),
				"net.tcp://" + hostPort + "/" + service);
			host.Open();
			return host;
		}
	}
}
