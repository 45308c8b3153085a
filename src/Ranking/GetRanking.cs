using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using CyteTec;
using ifid;

using System;
using IFacebook;


/// <summary>
/// Base for a ranking list: subclasses supply scene references, listeners, rows and paging, and
/// this class keeps the shared load state and row filling.
/// </summary>
public abstract class GetRanking : MonoBehaviour
{
	#region private properties
	public int numEntries;
	private int totalEntries;
	
	public float maxImagenWidth ;
	public float maxImagenHeight;
	#endregion

	#region abstract methods
	protected abstract void GetSceneReferences();
	protected abstract void RegisterEventListeners();
	protected abstract void AddUser(int userId, int pos, int points);
	protected abstract void AddUser(UserInfo user, int pos, int points);
	public abstract void Move(int pos, bool toMyPosition = false);
	public abstract void GetRankingRange(BackendRankingPeriodType period, int fromPos, int toPos, Action<bool> laterCallback = null);
	#endregion
	
	#region protected variables
	protected UIDraggablePanel mDraggablePanel;
	protected UIGrid mGrid;
	
	//control del rendimiento de renderizacion para evitar que la animacion de las filas se "entrecorta"
	protected Action onAppendFinish;
	protected Action onLoadingFinished;
	#endregion
	
	#region public methods
	/// <summary>
	/// Gets the total entries. Retrieves the total entries provided on the response packet
	/// CAUTION: this method doesn't continuosly updated.  
	/// NOTE:Seems that any filling list procedure will return a total items count, so a order to know the exactly total items number
	/// we must introduce a not filled request on the same period
	/// </summary>
	/// <returns>The total entries. -1 if not data present</returns>
	public int GetTotalEntries()
	{
		// Holds the size of the last appended batch, not a server total, or -1 after an empty or
		// null batch. It is 0 before any append.
		return totalEntries;
	}
	
	#region locking variables
	private object mLoadingLock;
	
	///variable que controla el bloqueo de la petición al servidor
	protected bool mLoading;
	
	private HashSet<int> mUserIdsLoading;
	
	/// <summary>
	/// Reads and writes share mLoadingLock with the pending user set. Setting false also drops
	/// every pending user id.
	/// </summary>
	public bool Loading
	{
		get
		{
			lock(mLoadingLock)
			{
				return mLoading;
			}
		}
		private set
		{
			lock(mLoadingLock)
			{
				mLoading	= value;
				//limpiar
				if (!mLoading)
				{
					mUserIdsLoading.Clear();
				}
			}
		}
	}
	#endregion
	#endregion

	#region overridden methods
	protected void Awake()
	{
		// Both must exist before any Loading, UpdateLoading or OnUserLoadFinished call, because
		// lock on a null object throws.
		mUserIdsLoading			= new HashSet<int>();
		mLoadingLock			= new object();
		
		GetSceneReferences();
	}
	
	protected void Start()
	{
		RegisterEventListeners();
	}

	/// <summary>
	/// Static, so it is shared by every ranking list, and enabling any one of them resets it for
	/// all.
	/// </summary>
	protected static bool fullLoaded = false;
	protected void OnEnable()
	{
		fullLoaded = false;
	}
	#endregion
	
	#region private methods
	protected IEnumerator WaitForReposition()
	{
		// Destroy only takes effect at the end of the frame, so waiting lets rows removed by Clear
		// leave the grid before it lays out the new ones.
		yield return new WaitForEndOfFrame();
		mGrid.Reposition();
	}
	
	/// <summary>
	/// Test-and-set. Only the caller that switches from idle to loading gets true, and a second
	/// caller during a load gets false.
	/// </summary>
	protected bool UpdateLoading()
	{
		bool updated	= false;
		lock(mLoadingLock)
		{
			updated = !mLoading;
			if (updated)
			{
				mLoading	= true;
			}
		}
		return updated;
	}
	
	protected void AddUserIdLoading(int userId)
	{
		lock(mLoadingLock)
		{
			mUserIdsLoading.Add(userId);
		}
	}
	#endregion
	#region public methods
	
	//elimina todas las entradas
	public void Clear()
	{
		//limpiamos la lista
		foreach (Transform child in transform)
		{
			Destroy(child.gameObject);
		}
		mGrid.repositionNow		= true;
		mDraggablePanel.ResetPosition();
		TextureCache.instance.FreeCache();
	}
	
	//avisa de la finalización de la actualización de un usuario
	protected void OnUserLoadFinished(int userId)
	{
		lock(mLoadingLock)
		{
			mUserIdsLoading.Remove(userId);
			// Callbacks in AppendFinished run while mLoadingLock is held. Removing an id that was
			// never added still fires them if the set is empty.
			if (mUserIdsLoading.Count == 0)
			{
				AppendFinished();
			}
		}
	}
	
	/// <summary>
	/// indicar que se ha acabado de hacer scroll hasta el final o hasta el inicio
	/// </summary>
	protected void OnFinished()
	{
		if (!Loading)
		{
			var springpanel = transform.parent.GetComponent<SpringPanel>();
			if (springpanel != null && springpanel.enabled == true){
				// A spring target above the current position pages back and one below pages
				// forward. An equal position does nothing.
				if (springpanel.target.y > transform.parent.transform.localPosition.y){
					transform.parent.parent.GetComponent<RankingBehaviour>().PreviousPage();
				}else if(springpanel.target.y < transform.parent.transform.localPosition.y){
					transform.parent.parent.GetComponent<RankingBehaviour>().NextPage();
				}
			}
		}
	}

	//incorpora los datos
	protected void Append(List<object> entries, Action onAppendFinish = null)
	{
		this.onAppendFinish	= onAppendFinish;
		// A non-empty batch always clears again below, so this only matters for empty input.
		if (!fullLoaded) Clear();

		if (entries != null && entries.Count > 0)
		{
			totalEntries				= entries.Count;
			Clear();
			//con el foreach no accedemos a la posición del array
			for(int i=0; i<entries.Count; i++)
			{
				// Each entry must be a string-keyed dictionary holding boxed ints under the enum
				// names. Any other type or a missing key throws.
				Dictionary<string, object> element	= (Dictionary<string, object>)entries[i];		
				AddUser((int)element[AppendIndexValues.entityId.ToString()], (int)element[AppendIndexValues.position.ToString()], (int)element[AppendIndexValues.amount.ToString()]);
			}
			StartCoroutine(WaitForReposition());
		}
		else
		{
			totalEntries				= - 1;
			// No rows will report back, so the load is closed here. Non-empty batches finish
			// through OnUserLoadFinished.
			AppendFinished();
		}
	}
	public void AppendSearch(List<object> entries, Action onAppendFinish = null)
	{
		this.onAppendFinish	= onAppendFinish;
		if (!fullLoaded) Clear();
		
		if (entries != null && entries.Count > 0)
		{
			totalEntries				= entries.Count;
			Clear();
			//con el foreach no accedemos a la posición del array
			for(int i=0; i<entries.Count; i++)
			{
				Dictionary<string, object> element	= (Dictionary<string, object>)entries[i];		
				AddUser((UserInfo)element[AppendSearchIndexValues.user.ToString()], (int)element[AppendSearchIndexValues.position.ToString()], (int)element[AppendSearchIndexValues.amount.ToString()]);
			}
			StartCoroutine(WaitForReposition());
		}
		else
		{
			totalEntries				= - 1;
			AppendFinished();
		}
	}
	
	protected void AppendFinished()
	{
		//para controlar que se han añadido todos los elementos para poder mostrar sus filas y usuarios
		if (onAppendFinish != null)
		{
			// This runs before mLoading is reset, so inside the callback Loading still reads true.
			onAppendFinish();
			onAppendFinish	= null;
		}
		//fin de la carga
		mLoading	= false;
		if (onLoadingFinished != null)
		{
			onLoadingFinished();
			//un único disparo
			onLoadingFinished	= null;
		}
	}
	#endregion
	
	public void Exit()
	{
		// The pending callbacks are kept, only the flag and pending ids are reset.
		Loading = false;
	}
}
