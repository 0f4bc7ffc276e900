namespace KactusDiscovery
{
	using System;
	using System.Net.Sockets;
	using System.Runtime.Remoting;
	using System.Runtime.Remoting.Messaging;
	using System.Runtime.Remoting.Proxies;
	using System.ServiceModel;

	/// <summary>
	/// Opens a channel of contract T to the app server at net.tcp://{valueA}/{valueB}, where valueA
	/// is the machine (host:port) and valueB the service's name on it. net.tcp gives the sessions
	/// that the contract requires.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public ServiceWrapper(string valueA, string valueB)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
				new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
			try
			{
				Channel = factory.CreateChannel();
			}
			catch (SocketException ex)
			{
				// Mono's net.tcp connects while it creates the channel, where .NET Framework
				// connects on the first call. The refusal is kept for that first call.
				Channel = (T)new UnreachableChannel(ex).GetTransparentProxy();
			}
		}

		public T Channel { get; private set; }

		/// <summary>
		/// A channel whose connection was refused: each call of T throws EndpointNotFoundException
		/// with the refusal's text, and as an IClientChannel it is Faulted, so Abort ends it.
		/// </summary>
		private class UnreachableChannel : RealProxy, IRemotingTypeInfo
		{
			private readonly SocketException error;

			public UnreachableChannel(SocketException error) : base(typeof(T))
			{
				this.error = error;
			}

			public string TypeName { get; set; }

			public bool CanCastTo(Type fromType, object o)
			{
				return fromType.IsAssignableFrom(typeof(T)) || fromType.IsAssignableFrom(typeof(IClientChannel));
			}

			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				if (call.MethodBase.DeclaringType == typeof(T))
					return new ReturnMessage(new EndpointNotFoundException(error.Message, error), call);
				object state = call.MethodName == "get_State" ? (object)CommunicationState.Faulted : null;
				return new ReturnMessage(state, null, 0, call.LogicalCallContext, call);
			}
		}
	}
}
