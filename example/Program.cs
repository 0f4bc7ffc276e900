// Does the COM client's part: logs in through AppServerProxy, reads the server's date and
// providers, and applies and reads back records of one provider.
namespace Example
{
	using System;
	using System.Linq;
	using ProxyBridge;

	public static class Program
	{
		/// <summary>
		/// Usage: Example.exe HOST:PORT SERVICE USER PASSWORD [PROVIDER [RECORD...]], where a
		/// RECORD's fields are separated by tabs.
		/// </summary>
		public static int Main(string[] args)
		{
			AppServerProxy proxy = new AppServerProxy();
			proxy.Set_Appserver(args[0], args[1]);
			object dataOut;
			string error;
			if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
			{
				Console.WriteLine(error);
				return 1;
			}
			Console.WriteLine("Fecha del servidor: " + proxy.BuscarFechaServidor());
			Console.WriteLine("Proveedores:\n" + proxy.AS_GetProviderNames());
			if (args.Length > 4)
			{
				object ownerData = null;
				object parameters = DBNull.Value;
				int count;
				if (args.Length > 5)
				{
					proxy.AS_ApplyUpdates(args[4], string.Join("\n", args.Skip(5)), -1, out count, ref ownerData);
					Console.WriteLine("Errores: " + count);
				}
				object records = proxy.AS_GetRecords(args[4], -1, out count, 0, null, ref parameters, ref ownerData);
				Console.WriteLine(records);
				Console.WriteLine("Registros: " + count);
			}
			proxy.Dispose();
			return 0;
		}
	}
}
