/*
 * Fills one list row's name and points labels; Awake caches the Name and Points child labels, so
 * Init needs Awake to have run first.
 */
using UnityEngine;

public class ScoreItemBehaviour : MonoBehaviour
{
    private UILabel mName;
    private UILabel mPoints;

	void Awake()
	{
        if (mName == null)
        {
            mName = transform.FindChild("Name").GetComponent<UILabel>();
        }

		if(mPoints == null )
        {
            mPoints = transform.FindChild("Points").GetComponent<UILabel>();
        }
        
	}

    public void Init(string name, int points)
    {
        mName.text = name;
        mPoints.text = points.ToString();
    }
}
