/*
 * Caches the game objects known to the client, keyed by id, with two secondary indexes: progId to
 * id and type to ids. AddGameObject keeps all three maps in step, and RemoveObject and RemoveNotIn
 * undo those entries. The ids set can also hold ids added through AddIds that have no info yet,
 * which ContainsInfo tells apart.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BackendGameObjects
{
    public const int UNKNOWN_ID  = Int32.MinValue;

    /// <summary>
    /// Every known id, whether or not its info has been loaded. This is the set that RemoveNotIn
    /// and RemoveObject work from.
    /// </summary>
    private HashSet<int> ids;

    private Dictionary<int, BackendGameObjectInfo> gameObjects;

    /// <summary>
    /// An empty or null progId is never stored here, so such objects can only be reached by id.
    /// </summary>
    private Dictionary<string, int> progIdToId;
    /// <summary>
    /// Ids for each non-empty type, in the order they were last added.
    /// </summary>
    private Dictionary<string, List<int>> typeToIds;

	public BackendGameObjects()
    {
        this.ids = new HashSet<int>();
        this.gameObjects = new Dictionary<int, BackendGameObjectInfo>();

		this.progIdToId = new Dictionary<string, int>();
		this.typeToIds = new Dictionary<string, List<int>>();
    }
	
	public void AddIds(IEnumerable<int> ids)
	{
        CollectionUtil.AddAll(ids, this.ids);
	}

    /// <summary>
    /// Adding an id that is already present replaces its info. In the type list the id is removed
    /// and appended again, so it appears once, at the end.
    /// </summary>
    public void AddGameObject(BackendGameObjectInfo gameObject)
    {    
        this.ids.Add(gameObject.Id);
        this.gameObjects[gameObject.Id] = gameObject;

        if (!string.IsNullOrEmpty(gameObject.ProgId))
        {
            this.progIdToId[gameObject.ProgId] = gameObject.Id;
        }
        
        if (!string.IsNullOrEmpty(gameObject.Type))
        {
            List<int> ids = this.typeToIds.ContainsKey(gameObject.Type) ? this.typeToIds[gameObject.Type] : null;
            
            if (ids == null)
            {
                ids = new List<int>();
                this.typeToIds[gameObject.Type] = ids;
            }
            
            if (ids.Contains(gameObject.Id))
            {
                ids.Remove(gameObject.Id);
            }
            
            ids.Add(gameObject.Id);
        }
    }


	public BackendGameObjectInfo this[int id]
	{
		get
		{
            return SecureDictionaryAccesor.Get<BackendGameObjectInfo>(this.gameObjects, id, null);
		}
	}

	/// <summary>
	/// An unknown progId maps to UNKNOWN_ID, which normally finds nothing, so the result is null.
	/// </summary>
	public BackendGameObjectInfo this[string progId]
	{
		get
		{
            return this[ GetId(progId) ];
		}
	}

	public int GetId(string progId)
	{    
        return SecureDictionaryAccesor.Get<int>(this.progIdToId, progId, UNKNOWN_ID);
	}
	
	public string GetProgId(int id)
	{
		string result = null;
		
		if (this.gameObjects.ContainsKey(id))
		{
			result = this.gameObjects[id].ProgId;
		}
		
		return result;
	}
	
	public IEnumerable<int> GetIdsByType(string type)
	{
		return SecureDictionaryAccesor.Get<IEnumerable<int>>(this.typeToIds, type, new List<int>());		
	}

	public int GetTypesCount(string type)
	{
        // Counts ids under the type. A type whose objects have all been removed keeps an empty
        // list and gives 0.
        return this.typeToIds.ContainsKey(type) && this.typeToIds[type] != null  ? this.typeToIds[type].Count : 0;
	}

	public ICollection<string> GetProgIdsByType(string type)
	{
		ICollection<string> progIds = new List<string>();
		
		using(IEnumerator<int> enumerator = this.GetIdsByType(type).GetEnumerator())
		{
			while(enumerator.MoveNext())
			{
				BackendGameObjectInfo gameInfo = this[enumerator.Current];
				
				if (gameInfo != null)
				{
					// ProgId may be null here, because objects are indexed by type even without a
					// progId.
					progIds.Add(gameInfo.ProgId);
				}
			}
		}
		
		return progIds;
	}
	
    public bool ContainsInfo(int id)
    {
        return this.gameObjects.ContainsKey(id);
    }

    /// <summary>
    /// A null onlyIds is treated as empty, so every id is removed. Ids are collected first and
    /// removed in a second pass, because removing from the HashSet while enumerating it would throw
    /// InvalidOperationException. The ids that were removed are returned.
    /// </summary>
    public IEnumerable<int> RemoveNotIn(ICollection<int> onlyIds)
    {
        if (onlyIds == null)
        { 
            onlyIds = new HashSet<int>(); 
        }

        ICollection<int> removables = new List<int>();
		
		using (IEnumerator<int> enumerator = this.ids.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (!onlyIds.Contains(enumerator.Current))
				{
					removables.Add(enumerator.Current);
				}
			}
		}
		
		using (IEnumerator<int> enumerator = removables.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				this.RemoveObject(enumerator.Current);
			}
		}

        return removables;
    }
	
	/// <summary>
	/// Returns false and changes nothing if the id was not in ids. An id that had no info is only
	/// dropped from ids.
	/// </summary>
	public bool RemoveObject(int id)
    {
		bool result = this.ids.Remove(id);
		
		if (result)
		{
			BackendGameObjectInfo gameObject = this[id];
			
			if (gameObject != null)
			{
				this.gameObjects.Remove(id);
				
				if (!string.IsNullOrEmpty(gameObject.ProgId))
				{
					this.progIdToId.Remove(gameObject.ProgId);
				}
				
				if (!string.IsNullOrEmpty(gameObject.Type) && this.typeToIds.ContainsKey(gameObject.Type))
				{
					List<int> ids = this.typeToIds[gameObject.Type];
					ids.Remove(gameObject.Id);
				}
			}
		}

        return result;
    }
}
