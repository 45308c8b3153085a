/*
 * Keeps a history of screens and popups built from prefabs, shows the top one in front by
 * adjusting its local z, and tracks whether the player is in the main menu, gameplay or a child
 * menu. menuStack holds menu names with the current menu on top. nameToMenu maps each name to a
 * stack of MenuShown entries, so the same popup name can be open more than once, and the helper
 * methods keep the two in step. Hidden menus are either parked at ZHidden when configured to stay
 * alive or queued in menusToDestroy and destroyed in LateUpdate. Awake must run before any
 * navigation call, and Init must run before any menu is instantiated.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MenuControllerBehaviour : MonoBehaviour
{
    public delegate void onMenuShown(MenuControllerBehaviour menuController, MenuShown menuLoaded);

    public const string KEY_MENU_NAME = "menuName";

    public enum MenuControllerState { MainMenu, GamePlay, InChild }

    private ConfigMenus configMenus;
    private Transform ScreensRoot;
    private Transform PopupsRoot;

    /// <summary>
    /// Per name, a stack of entries whose top is the live one; a key exists only while its stack is
    /// non-empty, because RemoveMenuShown deletes emptied keys.
    /// </summary>
    private Dictionary<string, Stack<MenuShown>> nameToMenu; 
    /// <summary>
    /// Menu names in navigation order with the current menu on top; GoBack pops it and shows the
    /// one below again.
    /// </summary>
    private Stack<string> menuStack;

    /// <summary>
    /// Menus hidden this frame that LateUpdate will destroy; ShowMenu takes an entry out again if
    /// it is shown before then.
    /// </summary>
    private List<MenuShown> menusToDestroy;

    /// <summary>
    /// Raised at the end of every ShowMenu, after State has been updated for the shown menu.
    /// </summary>
    public onMenuShown OnMenuShown;


    public MenuControllerState State { get; private set; }


    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (State == MenuControllerState.MainMenu)
            {
                Application.Quit();
            }
            else
            {
                GoBack();
            }
        }
    }

    public void Init(ConfigMenus config)
    {
        configMenus = config;

        // Both roots are looked up as children of this object by the names in the config; a
        // missing one throws an ArgumentException whose inner exception carries the missing name.
        ScreensRoot = transform.Find(configMenus.ScreensRoot);
        if (null == ScreensRoot)
        {
            throw new System.ArgumentException
                ("Null", new System.ArgumentNullException(configMenus.ScreensRoot));
        }

        PopupsRoot = transform.Find(configMenus.PopupsRoot);
        if (null == PopupsRoot)
        {
            throw new System.ArgumentException
                ("Null", new System.ArgumentNullException(configMenus.PopupsRoot));
        }
    }

    //Called by other objects in the game
    public GameObject GoToScreen(string path)
    {
        // Locking menuStack serialises navigation calls; it needs Awake to have created the stack.
        lock (menuStack)
        {
            return GoToPath(path, MenuShownAs.Screen);
        }
    }

    public GameObject GoToPopup(string name)
    {
        lock (menuStack)
        {
            // Popups requested by name always get a fresh entry from InstanceMenuShown, so the
            // same popup can be stacked on top of itself.
            return ShowMenu(InstanceMenuShown(name, MenuShownAs.Popup));
        }
    }

    public GameObject GoToPopup(GameObject popup)
    {
        lock (menuStack)
        {
            return ShowMenu(InstanceMenuShown(popup, MenuShownAs.Popup));
        }
    }

    //Called by other objects in the game
    public GameObject GoBack()
    {
        GameObject shown = null;

        // In gameplay, back does not pop the history but navigates to the main menu with a fresh
        // path.
        if (State == MenuControllerState.GamePlay)
        {
            shown = GoToScreen("MainMenu");
        }
        else
        {
            lock (menuStack)
            {
                // Back needs at least two entries, so the bottom menu is never popped; with one or
                // none the method returns null.
                if (1 < menuStack.Count)
                {
                    // The top menu is hidden, its latest registration dropped and its name popped,
                    // so the menu below becomes current.
                    string menuNameToRemove = menuStack.Peek();

                    MenuShown menuShownToRemove = GetMenuShown(menuNameToRemove);
                    HideMenu(menuShownToRemove);
                    RemoveMenuShown(menuNameToRemove);
                    menuStack.Pop();

                    // The new top already is the current registration, so ShowMenu treats it as
                    // the same menu and does not push it again; it is recreated by NewScreen if it
                    // was destroyed while hidden.
                    shown = ShowMenu(GetMenuShown(menuStack.Peek()));
                }
            }
        }

        return shown;
    }

    private void QuitGame()
    {
        Application.Quit();
  }  
    
    private void Awake()
    {
        nameToMenu = new Dictionary<string, Stack<MenuShown>>();
        menuStack = new Stack<string>();

        menusToDestroy = new List<MenuShown>();
    }

    /// <summary>
    /// Menus hidden during this frame's updates are destroyed here together; clearing GameObject
    /// makes a later ShowMenu of the same entry instantiate a new object.
    /// </summary>
    private void LateUpdate()
    {
        if (0 < menusToDestroy.Count)
        {
            while (0 < menusToDestroy.Count)
            {
                MenuShown menuShown = menusToDestroy[0];

                if (null != menuShown.GameObject)
                {
                    DestroyImmediate(menuShown.GameObject);
                    menuShown.GameObject = null;
                }

                menusToDestroy.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Navigates to the last name of a path split on SCREEN_PATH_SPLITTER and returns its
    /// GameObject, or null when nothing changed. A path whose first name is SCREEN_PATH_CURRENT
    /// keeps the current history; any other path replaces it with the path's names, last name on
    /// top.
    /// </summary>
    private GameObject GoToPath(string path, MenuShownAs shownAs)
    {
        //divide the path
        string[] names = path.Split(AlbeRixConsts.SCREEN_PATH_SPLITTER);

        //point to the last name
        string screenTo = names[names.Length - 1];

        bool isSetCurrent = AlbeRixConsts.SCREEN_PATH_CURRENT != names[0]; ;

        GameObject shown = null;
        string showing = 0 < menuStack.Count ? menuStack.Peek() : null;
        List<MenuShown> newMenuStack = new List<MenuShown>();
        bool newMenuStackCreated = false;
        
        // Fresh path: every registered name loses its latest entry, which is queued for
        // destruction or, if keep-alive, hidden at ZHidden.
        if (isSetCurrent)
        {
            newMenuStackCreated = true;

            //create new stack remove all but keep alive menus and popups
            ICollection<string> enumMenuNames = new LinkedList<string>(nameToMenu.Keys);
            // The keys are copied first because RemoveMenuShown removes keys from nameToMenu
            // inside this loop.
            foreach (string visibleMenuName in enumMenuNames)
            {
                MenuShown visibleMenu = GetMenuShown(visibleMenuName);
                if (!configMenus.ShouldKeepAlive(visibleMenu))
                {
                    menusToDestroy.Add(visibleMenu);
                }
                else
                {
                    //keep alive this menu
                    HideMenu(visibleMenu);
                }

                RemoveMenuShown(visibleMenu.Name);
            }

            //go to path
            for (int i = names.Length - 1; 0 <= i; i--)
            {
                // Names are added last to first, so for a path A, B, C the list is C, B, A and C
                // is shown. Every name except the target is registered here; ShowMenu registers
                // the target when it shows it.
                string menuName = names[i];
                MenuShown menuShownTo = new MenuShown(menuName, shownAs);
                newMenuStack.Add(menuShownTo);
                if (i < names.Length - 1) PutMenuShown(menuName, menuShownTo);
            }
        }
        else
        {
            // Relative path: nothing happens when the target already is the top name.
            newMenuStackCreated = showing == null || showing != screenTo;
            if (newMenuStackCreated)
            {
                //screen to
                MenuShown menuShownTo = GetMenuShown(screenTo);
                // An existing registration of the target is reused; otherwise a fresh entry is
                // made with no GameObject yet.
                if (null == menuShownTo)
                {
                    menuShownTo = new MenuShown(screenTo, shownAs);
                }

                //preapre stop for to
                newMenuStack.Add(menuShownTo);
                shown = menuShownTo.GameObject;

                bool IsScreenToAPopup = MenuShownAs.Popup == menuShownTo.As;

                //destroy menus not persistent or popup
                foreach (string visibleMenuName in menuStack)
                {
                    // The walk goes from top to bottom of the old history. Below a popup target
                    // every other menu stays; below a screen only anchor menus stay, and the rest
                    // are hidden and unregistered.
                    MenuShown visibleMenu = GetMenuShown(visibleMenuName);
                    if (menuShownTo != visibleMenu)
                    {
                        bool shouldAnchor = configMenus.IsAnchor(visibleMenuName);
                        bool keep = IsScreenToAPopup || shouldAnchor;

                        if (keep)
                        {
                            //keep the menu on screen
                            newMenuStack.Add(visibleMenu);
                        }
                        else
                        {
                            //hide the menu
                            HideMenu(visibleMenu);

                            RemoveMenuShown(visibleMenuName);
                        }
                    }
                }
            }
        }

        if (newMenuStackCreated)
        {
            // newMenuStack[0] is the target; ShowNewMenuStack shows it and makes it the top of
            // menuStack.
            ShowNewMenuStack(newMenuStack);
            shown = newMenuStack[0].GameObject;
        }

        return shown;
    }

    /// <summary>
    /// Removes every history entry whose GameObject is the given one and shows the first remaining
    /// entry; an object not in the history only goes through HideMenu, which parks it or queues it
    /// for destruction.
    /// </summary>
    public void Hide(GameObject gameObject, MenuShownAs shownAs)
    {
        List<MenuShown> newMenuStack = new List<MenuShown>();
        bool newMenuStackCreated = false;

        foreach (string visibleMenuName in menuStack)
        {
            MenuShown visibleMenu = GetMenuShown(visibleMenuName);

            if (gameObject == visibleMenu.GameObject)
            {
                HideMenu(visibleMenu);

                RemoveMenuShown(visibleMenu.Name);

                newMenuStackCreated = true;
            }
            else
            {
                newMenuStack.Add(visibleMenu);
            }
        }

        if (newMenuStackCreated)
        {
            // If nothing remains, ShowNewMenuStack shows nothing and leaves menuStack empty.
            ShowNewMenuStack(newMenuStack);
        }
        else
        {
            HideMenu(new MenuShown(gameObject, shownAs));
        }
    }

    /// <summary>
    /// Shows the first menu, runs every other one through HideMenu, then rebuilds menuStack from
    /// the list in reverse so the first entry ends on top. The other menus stay registered in
    /// nameToMenu, so GoBack can show them again.
    /// </summary>
    private void ShowNewMenuStack(List<MenuShown> menus)
    {
        System.Text.StringBuilder logMsg = new System.Text.StringBuilder();

        using (List<MenuShown>.Enumerator menuEnumerator = menus.GetEnumerator())
        {
            if (menuEnumerator.MoveNext())
            {
                logMsg.Append(menuEnumerator.Current.Name); logMsg.Append(",");
                ShowMenu(menuEnumerator.Current);

                while (menuEnumerator.MoveNext())
                {
                    logMsg.Append(menuEnumerator.Current.Name); logMsg.Append(",");
                    MenuShown menu = menuEnumerator.Current;
                    HideMenu(menu);
                }
            }
        }

        //unload unused assets
        Resources.UnloadUnusedAssets();

        // ShowMenu above pushed the first name; clearing discards that push together with the old
        // history before the rebuild.
        menuStack.Clear();

        for (int i = menus.Count - 1; 0 <= i; i--)
        {
            menuStack.Push(menus[i].Name);
        }

        Logging.LogVerbose("{0}", logMsg.ToString());
    }

    //From a name or gameobject, shows menu an push it into stack
    private GameObject ShowMenu(MenuShown menu)
    {
        // Entries made from a name have no object until first shown, or after LateUpdate destroyed
        // it.
        if (null == menu.GameObject)
        {
             menu.GameObject = NewScreen(menu.Name);
        }

        MenuShown menuShown = GetCurrentMenuShown();

        // An entry that already is the current one is neither repositioned as a popup nor pushed
        // again.
        bool isTheSameMenuShown = menuShown == null ? false : menuShown == menu;

        switch (menu.As)
        {
            case MenuShownAs.Screen:
                // A screen goes at the current menu's z capped at ZShown, plus ZShownPlus; with
                // ZShown 0 and ZShownPlus -1, a current menu at z 5 is capped to 0 and the new
                // screen lands at -1.
                float z = menuShown != null && menuShown.GameObject != null ? menuShown.GameObject.transform.localPosition.z : configMenus.ZShown;
                if (z > configMenus.ZShown) z = configMenus.ZShown;
                SetZ(menu.GameObject, z + configMenus.ZShownPlus);
                break;
            case MenuShownAs.Popup:
                if (isTheSameMenuShown)
                {
                    break;
                }
                // Popups use the same rule with ZPopupBase and ZPopupPlus; with ZPopupBase 10,
                // ZPopupPlus 2 and the current menu at z 3, the popup goes to 5.
                float z2 = menuShown != null ? menuShown.GameObject.transform.localPosition.z : configMenus.ZPopupBase;
                if (z2 > configMenus.ZPopupBase) z2 = configMenus.ZPopupBase;
                SetZ(menu.GameObject, z2 + configMenus.ZPopupPlus);
                break;
        }

        menu.GameObject.SetActive(true);
        // Rescues an entry hidden earlier this frame from its pending destruction.
        menusToDestroy.Remove(menu);

        if (!isTheSameMenuShown)
        {
            menuStack.Push(menu.Name);
            // Registers the entry only when it is not already the latest one under its name, so
            // showing a screen again does not grow its name stack.
            if (GetMenuShown(menu.Name) != menu) PutMenuShown(menu.Name, menu);
        }

        //change menu controller state
        string menuName = menu.Name;
        // State drives Escape in Update and GoBack: MainMenu quits, GamePlay returns to the main
        // menu, InChild pops one level.
        if (menuName == "MainMenu")
        {
            State = MenuControllerState.MainMenu;
        }
        else if (PerpetuousObjectBehaviour.Instance.ConfigMenus.IsGameMenu(menuName)
                  || menuName == "GamePlay")
        {
            State = MenuControllerState.GamePlay;
        }
        else
        {
            State = MenuControllerState.InChild;
        }

        if (null != OnMenuShown)
        {
            OnMenuShown(this, menu);
        }

        return menu.GameObject;
    }

    /// <summary>
    /// Hiding never deactivates the object or touches menuStack or nameToMenu; callers unregister
    /// the entry themselves.
    /// </summary>
    private void HideMenu(MenuShown menu)
    {
        if (null == menu) return;

        bool destroyMenu = true;

        // Keep-alive menus are only moved to ZHidden and keep their GameObject.
        if (configMenus.ShouldKeepAlive(menu))
        {
            //hide menu and keep alive
            SetZ(menu.GameObject, configMenus.ZHidden);
            destroyMenu = false;
        }
        else
        {
            // A popup is kept while a different popup is the current menu, so popups hidden under
            // another popup are not destroyed.
            if (menu.As == MenuShownAs.Popup)
            {
                MenuShown CurrentMenu = GetCurrentMenuShown();
                if (CurrentMenu != null
                    && CurrentMenu.As == MenuShownAs.Popup
                    && CurrentMenu.Name != menu.Name)
                {
                    destroyMenu = false;
                }
            }
        }

        if(destroyMenu) menusToDestroy.Add(menu);        
    }

    /// <summary>
    /// Screens reuse the latest registered entry with the same name, so one screen instance is
    /// shared; popups always get a new entry.
    /// </summary>
    private MenuShown InstanceMenuShown(string menuName, MenuShownAs shownAs = MenuShownAs.Screen)
    {
        MenuShown menuShown = null;

        //compatibility
        switch (shownAs)
        {
            case MenuShownAs.Screen:
                menuShown = GetMenuShown(menuName);
            break;
            case MenuShownAs.Popup:
            break;
        }

        if(menuShown == null)
        {
            menuShown = new MenuShown(menuName, shownAs);
        }

        return menuShown;
    }

    /// <summary>
    /// Like the name overload, but looks screens up by the object's name and wraps the given object
    /// instead of loading a prefab later.
    /// </summary>
    private MenuShown InstanceMenuShown(GameObject gameObject, MenuShownAs shownAs = MenuShownAs.Screen)
    {
        MenuShown menuShown = null;

        //compatibility
        switch (shownAs)
        {
            case MenuShownAs.Screen:
                menuShown = GetMenuShown(gameObject.name);
                break;
            case MenuShownAs.Popup:
                break;
        }

        if (menuShown == null)
        {
            menuShown = new MenuShown(gameObject, shownAs);
        }

        return menuShown;
    }
    
    /// <summary>
    /// Loads the prefab named for the menu and the configured orientation from Resources and
    /// instantiates it under ScreensRoot, for screens and popups alike; a missing prefab or one
    /// that is not a GameObject throws ArgumentException.
    /// </summary>
    private GameObject NewScreen(string name)
    {
        //get name with orientation
        string objectName = AlbeRixConsts.GetObjectNameWithOrientation(name, PerpetuousObjectBehaviour.Instance.ConfigMenus.ScreenOrientation);
        //get the prefab with this name
        UnityEngine.Object prefab = Resources.Load(objectName);
        //if not found
        if (null == prefab)
        {
            throw new System.ArgumentException(string.Format("Resource not found: {0}", name));
        }

        GameObject gameObject = Instantiate(prefab) as GameObject;

        if (null == gameObject)
        {
            throw new System.ArgumentException(string.Format("Screen not found: {0}", name));
        }

        //position the object in the screen
        Transform transf = gameObject.transform;

        Vector3 positionBefore = transf.localPosition;
        Vector3 scaleBefore = transf.localScale;

        // Assigning parent keeps world placement, so the prefab's local scale and position are
        // saved first and restored to apply relative to ScreensRoot.
        transf.parent = ScreensRoot;
        transf.localScale = scaleBefore;
        transf.localPosition = positionBefore;

        return gameObject;
    }

    private void SetZ(GameObject gameObject, float z)
    {
        Vector3 position = gameObject.transform.localPosition;
        position.z = z;
        gameObject.transform.localPosition = position;
    }

    /// <summary>
    /// Returns the latest entry registered under the name, or null.
    /// </summary>
    private MenuShown GetMenuShown(string menuName)
    {
        MenuShown menuShown = null;

        if (nameToMenu.ContainsKey(menuName))
        {
            Stack<MenuShown> menusShown = nameToMenu[menuName];
            if (0 < menusShown.Count)
            {
                menuShown = menusShown.Peek();
            }
        }

        return menuShown;
    }

    private void PutMenuShown(string menuName, MenuShown menuShown)
    {
        if (!nameToMenu.ContainsKey(menuName))
        {
            nameToMenu[menuName] = new Stack<MenuShown>();
        }

        Stack<MenuShown> menusShown = nameToMenu[menuName];
        menusShown.Push(menuShown);
    }

    /// <summary>
    /// Pops only the latest entry and drops the key when its stack empties, keeping the
    /// non-empty-key rule that GetCurrentMenuShown relies on.
    /// </summary>
    private MenuShown RemoveMenuShown(string menuName)
    {
        MenuShown removed = null;

        if (nameToMenu.ContainsKey(menuName))
        {
            Stack<MenuShown> menusShown = nameToMenu[menuName];
            if(0 < menusShown.Count)
            {
                removed = menusShown.Pop();
            }

            if(0 == menusShown.Count)
            {
                nameToMenu.Remove(menuName);
            }
        }

        return removed;
    }

    /// <summary>
    /// The current menu is the latest registration of the top name; null when the history is empty
    /// or that name has no registration, and Peek cannot hit an empty stack because of the key
    /// rule.
    /// </summary>
    private MenuShown GetCurrentMenuShown()
    {
        MenuShown menu = null;

        if (0 < menuStack.Count)
        {
            string menuName = menuStack.Peek();
            if (nameToMenu.ContainsKey(menuName))
            {
                menu = nameToMenu[menuName].Peek();
            }
        }

        return menu;
    }
}
