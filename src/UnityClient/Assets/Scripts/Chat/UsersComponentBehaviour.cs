/*
 * Holds one SFS user as the active player; it is null until SetActivePlayer is called.
 */
using UnityEngine;
using Sfs2X.Entities;

public class UsersComponentBehaviour : MonoBehaviour
{
	// PRIVATE
	private SFSUser m_activePlayer = null;

	public void SetActivePlayer(SFSUser activePlayer)
	{
		m_activePlayer = activePlayer;
	}
	
	public SFSUser GetActivePlayer()
	{
		return m_activePlayer;
	}
}
