// Stand-in for the Soomla store plug-in (outside code, not served by any registry): its StoreEvents
// component, the one object that would receive the store's native messages. Nothing can be bought
// through it yet (the store's purchases and events come with the payment work, where billing answers
// unpaid unless a test's own call makes a purchase succeed).
using UnityEngine;

namespace Soomla
{
    public class StoreEvents : MonoBehaviour
    {
        private static StoreEvents instance;

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(this);
            }
        }
    }
}
