namespace Tests
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.ServiceModel;
	using System.Threading;
	using ProxyBridge;
	using Xunit;

	public class AppServerProxyTests
	{
		private readonly string address;
		private object ownerData;

		public AppServerProxyTests()
		{
			// Binding port 0 makes the system choose a port that is free at that moment. Stopping
			// the listener releases it so Host can bind it, and because xUnit builds a new
			// instance for each test, each test gets its own address.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
		}

		private ServiceHost Host(string password = "secreto")
		{
			// The default password matches the one LogIn sends, and Host("otra") uses it to make a
			// later login fail.
			return AppServer.Program.Start(address, "AppServer", new Dictionary<string, string> { { "admin", password } });
		}

		private AppServerProxy Connect()
		{
			// Only sets the address and service name and does not log in, so the session has no
			// user until ProgramLogin is called.
			AppServerProxy proxy = new AppServerProxy();
			proxy.Set_Appserver(address, "AppServer");
			return proxy;
		}

		private AppServerProxy LogIn()
		{
			AppServerProxy proxy = Connect();
			object dataOut;
			string error;
			Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
			return proxy;
		}

		private void Execute(AppServerProxy proxy, string commandText, object parameter = null)
		{
			proxy.AS_Execute(null, commandText, ref parameter, ref ownerData);
		}

		[Fact]
		public void ProgramLoginWithoutServerReturnsZeroAndTheTransportError()
		{
			AppServerProxy proxy = Connect();
			object dataOut;
			string error;
			// No host is started, so the connection is refused. The test still expects 0 from
			// ProgramLogin, with the refusal's text in error.
			Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
			Assert.Contains("refused", error);
			proxy.Dispose();
		}

		[Fact]
		public void ProgramLoginReturnsTheUserOrTheServersError()
		{
			using (Host())
			{
				object dataOut;
				string error;
				Assert.Equal(0, Connect().ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
				Assert.Equal(new object[] { "admin" }, dataOut);
				// Each Connect opens its own session, so this failed login with a wrong password
				// does not affect the earlier one.
				Assert.Equal(1, Connect().ProgramLogin(new object[] { "admin", "mala" }, out dataOut, out error));
				Assert.Contains("contraseña", error);
			}
		}

		[Fact]
		public void AppliedRecordsAreReadBack()
		{
			using (Host())
			{
				AppServerProxy proxy = LogIn();
				Execute(proxy, "create table CIUDADES (CODIGO, NOMBRE)");
				int count;
				// Two lines become two inserted rows. When no insert fails, the server returns
				// null, and the test expects the proxy to hand that back as DBNull.Value with a
				// count of 0.
				Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("CIUDADES", "BOG\tBogotá\nMED\tMedellín", 0, out count, ref ownerData));
				Assert.Equal(0, count);
				// Three fields do not fit the two columns, so SQLite rejects the row, giving one
				// error string and a count of 1.
				Assert.IsType<string>(proxy.AS_ApplyUpdates("CIUDADES", "CAL\tCali\tde más", 0, out count, ref ownerData));
				Assert.Equal(1, count);

				// DBNull.Value passes no parameters, so every row of CIUDADES comes back. A single
				// value such as "MED" is expected to fill the query's one placeholder.
				object parameters = DBNull.Value;
				Assert.Equal("BOG\tBogotá\nMED\tMedellín", proxy.AS_GetRecords("CIUDADES", -1, out count, 0, null, ref parameters, ref ownerData));
				Assert.Equal(2, count);
				parameters = "MED";
				Assert.Equal("MED\tMedellín", proxy.AS_GetRecords("CIUDADES", -1, out count, 0,
					"select * from CIUDADES where CODIGO = ?", ref parameters, ref ownerData));
			}
		}

		[Fact]
		public void ProviderCallsAnswerFromTheServersTables()
		{
			using (Host())
			{
				AppServerProxy proxy = LogIn();
				Execute(proxy, "create table PAISES (CODIGO, NOMBRE)");
				Execute(proxy, "insert into PAISES values ('CO', 'Colombia'), ('PE', 'Perú')");
				Assert.Contains("PAISES", ((string)proxy.AS_GetProviderNames()).Split('\n'));
				Assert.Equal("CODIGO\nNOMBRE", proxy.AS_GetParams("PAISES", ref ownerData));
				Assert.Equal("PE\tPerú", proxy.AS_RowRequest("PAISES", "PE", 0, ref ownerData));

				object[] query = { "select NOMBRE from PAISES where CODIGO = ?", "CO" };
				// The first element is the SQL text and the rest are its parameters, and the first
				// column of the first row comes back. The update through Execute shows that the
				// second read sees the changed value.
				Assert.Equal("Colombia", proxy.AS_DataRequest("PAISES", query));
				Execute(proxy, "update PAISES set NOMBRE = 'COLOMBIA' where CODIGO = ?", "CO");
				Assert.Equal("COLOMBIA", proxy.AS_DataRequest("PAISES", query));
			}
		}

		[Fact]
		public void CompanyCallsRunInTheSession()
		{
			using (Host())
			{
				AppServerProxy proxy = LogIn();
				object dataOut;
				string error;
				Assert.Equal(2, proxy.Generic(new object[] { "a", 7 }, out dataOut));
				Assert.Equal(new object[] { "a", 7 }, dataOut);
				// The test expects the proxy to turn DBNull.Value into a one-element array holding
				// an empty string.
				Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
				Assert.Equal(new object[] { "" }, dataOut);
				Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);

				proxy.AsignaEmpresa(new object[] { "EMP01" });
				// The company from AsignaEmpresa and the logged-in user are kept in the server's
				// session, so the SALIDAS row written here carries both.
				proxy.ActualizarSalidas("NOM01");
				Assert.Equal(0, proxy.EjecutarSQL(new object[] { "select USUARIO, EMPRESA from SALIDAS where PROGRAMA = ?", "NOM01" }, out dataOut, out error));
				Assert.Equal(new object[] { new object[] { "admin", "EMP01" } }, dataOut);

				Assert.Equal(0, proxy.EjecutarSQL(new object[] { "insert into PROGRAMAS values (?, ?)", "NOM01", "/opt/nomina" }, out dataOut, out error));
				// A code that has a path gets the parameters appended after a space, while the
				// unknown code "NADA" gives null in its slot.
				proxy.BuscarPathProgramaArreglo(new object[] { "NOM01", "NADA" }, "-e 1", "A", "admin", out dataOut);
				Assert.Equal(new object[] { "/opt/nomina -e 1", null }, dataOut);

				// Each call inserts a row into RMT and returns its new rowid, so two calls never
				// return the same number.
				Assert.NotEqual(proxy.GenerarRMT(new object[] { "a" }), proxy.GenerarRMT(new object[] { "a" }));

				// The misspelled SQL makes SQLite raise an error, which EjecutarSQL reports as 1
				// with SQLite's message.
				Assert.Equal(1, proxy.EjecutarSQL(new object[] { "selec 1" }, out dataOut, out error));
				Assert.Contains("syntax error", error);
			}
		}

		[Fact]
		public void CallBeforeLoginThrowsTheServersFault()
		{
			using (Host())
			{
				COMException ex = Assert.Throws<COMException>(() => Connect().AS_GetProviderNames());
				Assert.Contains("ProgramLogin", ex.Message);
			}
		}

		[Fact]
		public void DroppedSessionIsReopenedAndLoggedInAgain()
		{
			ServiceHost host = Host();
			AppServerProxy[] proxies = { LogIn(), LogIn(), LogIn(), LogIn(), LogIn() };
			// Closing and reopening the host drops all five sessions, while each proxy still holds
			// its old channel.
			host.Close();
			host = Host();
			object dataOut;
			string error;
			int count;
			object parameters = new object[0];
			// The test expects a read through AS_GetRecords to be answered at once. The
			// update-style calls are expected to throw once, then work on the next call, and
			// Generic's failure is expected to mention "inactividad".
			Assert.Equal("1", proxies[0].AS_GetRecords(null, -1, out count, 0, "select 1", ref parameters, ref ownerData));
			Assert.Throws<COMException>(() => proxies[1].AS_ApplyUpdates("RMT", "", 0, out count, ref ownerData));
			Assert.Equal(DBNull.Value, proxies[1].AS_ApplyUpdates("RMT", "", 0, out count, ref ownerData));
			Assert.Throws<COMException>(() => proxies[2].EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
			Assert.Equal(0, proxies[2].EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
			Assert.Throws<COMException>(() => Execute(proxies[3], "select 1"));
			COMException ex = Assert.Throws<COMException>(() => proxies[4].Generic(new object[] { "a" }, out dataOut));
			Assert.Contains("inactividad", ex.Message);

			host.Close();
			// With the password changed, the proxy's stored credentials no longer log in, and the
			// server's "contraseña" message is expected inside the COMException.
			using (Host("otra"))
			{
				ex = Assert.Throws<COMException>(() => proxies[0].EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
				Assert.Contains("contraseña", ex.Message);
			}
		}

		[Fact]
		public void DisposeClosesTheSession()
		{
			using (Host())
			{
				AppServerProxy proxy = LogIn();
				proxy.Dispose();
				// After Dispose, the session is expected to be gone, so any later call throws.
				Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
			}
		}

		/// <summary>
		/// Relays connections from 127.0.0.2 to the host on the same port. Once Cut is set, the
		/// server's next reply closes its connection instead of reaching the client, as when a channel
		/// breaks after the server ran the call.
		/// </summary>
		private class Relay
		{
			/// <summary>
			/// Volatile because the test thread sets it while the reply pump threads read and clear
			/// it.
			/// </summary>
			public volatile bool Cut;
			public readonly string Address;

			public Relay(string hostAddress)
			{
				int port = int.Parse(hostAddress.Split(':')[1]);
				// The relay listens on a second loopback address with the host's port, so its
				// Address differs from the host's only in the IP.
				TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.2"), port);
				listener.Start();
				Address = "127.0.0.2:" + port;
				// A background accept loop. For each client it opens a new connection to the host
				// and starts one pump for each direction, and background threads do not keep the
				// test process alive.
				new Thread(() =>
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						TcpClient server = new TcpClient("127.0.0.1", port);
						new Thread(() => Pump(client, server, false)) { IsBackground = true }.Start();
						// Only the server-to-client pump passes replies as true, so Cut affects
						// replies and never requests.
						new Thread(() => Pump(server, client, true)) { IsBackground = true }.Start();
					}
				}) { IsBackground = true }.Start();
			}

			private void Pump(TcpClient from, TcpClient to, bool replies)
			{
				byte[] buffer = new byte[65536];
				try
				{
					int read;
					while ((read = from.GetStream().Read(buffer, 0, buffer.Length)) > 0)
					{
						// Cut is checked only after a reply has been read, so the server has
						// already run the call. Clearing Cut limits the drop to one reply.
						if (replies && Cut)
						{
							Cut = false;
							break;
						}
						to.GetStream().Write(buffer, 0, read);
					}
				}
				catch (Exception)
				{
				}
				// Closing both sockets makes the pump for the other direction fail its read and
				// end, and the catch above swallows that failure.
				from.Close();
				to.Close();
			}
		}

		[Fact]
		public void UpdateThatReachedTheServerBeforeTheChannelBrokeIsNotSentAgain()
		{
			using (Host())
			{
				Relay relay = new Relay(address);
				AppServerProxy proxy = new AppServerProxy();
				proxy.Set_Appserver(relay.Address, "AppServer");
				object dataOut;
				string error;
				int count;
				Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
				Execute(proxy, "create table VENTAS (CODIGO)");
				// The reply to AS_ApplyUpdates is dropped after the server has inserted V1, so the
				// proxy throws. The same happens for the EjecutarSQL insert of V2.
				relay.Cut = true;
				Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("VENTAS", "V1", 0, out count, ref ownerData));
				relay.Cut = true;
				Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "insert into VENTAS values ('V2')" }, out dataOut, out error));
				object parameters = DBNull.Value;
				// Each row appears exactly once, which shows that neither update was sent again
				// when the proxy reconnected.
				Assert.Equal("V1\nV2", proxy.AS_GetRecords("VENTAS", -1, out count, 0, null, ref parameters, ref ownerData));
			}
		}
	}
}
