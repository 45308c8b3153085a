using System.Collections.Generic;


/// <summary>
/// This class has the main information that identify a type of game object.
/// </summary>
public class BackendObjectDefinition
{
	private BackendObjectDefinition()
    {
        this.Data = new Dictionary<string, string>();
    }
	
	public BackendObjectDefinition(int objectId) : this()
	{
        this.Data[BackendConsts.PARAMETER_OBJECTID] = objectId.ToString();
	}
	
	public BackendObjectDefinition(string progId, string community)  : this()
	{
        this.Data[BackendConsts.PARAMETER_PROGID] = progId;   
        this.Data[BackendConsts.PARAMETER_COMMUNITY] = community;
	}
    
    public Dictionary<string, string> Data { get; private set;}
}
