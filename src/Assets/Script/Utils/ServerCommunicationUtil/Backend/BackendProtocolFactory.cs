/// <summary>
/// Maps a BackendProtocolType to a new protocol object: HTTP and Direct both give a
/// BackendProtocolDirect, and DNS gives a BackendProtocolDNS. Any other value returns null. The
/// private nested subclasses just call the base constructors.
/// </summary>
public abstract class BackendProtocolFactory {
	
	private class BackendProtocolDirectCreator : BackendProtocolDirect {
		public BackendProtocolDirectCreator() : base () {}
	}
	
	private class BackendProtocolDNSCreator : BackendProtocolDNS {
		public BackendProtocolDNSCreator() : base () {}
	}
	
	public static IBackendProtocol NewInstance(BackendProtocolType type) {
		IBackendProtocol result = null;
		switch (type)
		{
			case BackendProtocolType.HTTP:
			case BackendProtocolType.Direct:
				result = new BackendProtocolDirectCreator();
				break;
			case BackendProtocolType.DNS:
				result = new BackendProtocolDNSCreator();
				break;
		}
		return result;
	}
}
