using System.Collections.Generic;

public enum BackendProtocolType { HTTP, Direct, DNS }

public enum BackendProtocolParameter { host, port, domain }

public enum BackendInitDataSetKey { url, port, version, protocolType, retrySeconds, maxIdleSeconds }

/// <summary>
/// How the backend is reached: hello and ping parameters, their answers, and request signing.
/// </summary>
public interface IBackendProtocol {
	BackendProtocolType GetProtocolType();
	void Init(IDictionary<string, object> parameters);
	Dictionary<string, string> GetParametersHello();
	Dictionary<string, string> GetParametersPing();
	bool HelloResponded(BackendResponse response);
	bool PingResponded(BackendResponse response);
	string Sign(Dictionary<string, string> parametersInOut);
	long GetTimestampDiff();
}
