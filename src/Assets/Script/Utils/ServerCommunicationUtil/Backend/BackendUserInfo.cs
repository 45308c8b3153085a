using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Backend user info.
/// Client side representation of backend user info.
/// </summary>
public class BackendUserInfo
{
	IDictionary<string, object> data;
    public BackendUserInfo(IDictionary<string, object> data)
    {
		// The dictionary is kept by reference, so later changes to it show through the indexers.
		this.data = data;
		Id = SecureDictionaryAccesor.Get<int>(data, BackendUserInfoKey.userId.ToString());
		ExtraData = new BackendExtraData((IDictionary)data);
    }

    public int Id { get; private set; }

    public BackendExtraData ExtraData { get; private set; }

	/// <summary>
	/// Gets the <see cref="BackendUserInfo"/> value with the specified key,
	/// the key must be a value from the enum <see cref="BackendUserInfoKey"/>
	/// </summary>
	/// <value>The key.</value>
	public object this[ string key ]
	{
		get {
			// A missing key yields null instead of throwing. The enum indexer looks up the enum's
			// name.
			return data.ContainsKey(key)?data[key]:null;
		}
	}
	/// <summary>
	/// Gets the <see cref="BackendUserInfo"/> value with the specified key, wich key must belong to <see cref="BackendUserInfoKey">BackendUserInfoKey enum.</see>
	/// </summary>
	/// <value>The key.</value>
	public object this[ BackendUserInfoKey key ]
	{
		get {
			return this[key.ToString()];
		}
	}
}
