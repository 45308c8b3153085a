// The host's part of a Unity player: starts the outside servers' stand-ins on this machine and builds
// the start scene as Unity would load it, then the frame loop runs it.
using System;
using Sfs2X.Server;
using StandIns;
using UnityEngine;

public static partial class Host
{
    public static BackendStandIn Backend { get; private set; }
    public static SmartFoxServerStandIn SmartFox { get; private set; }

    /// <summary>The backend and SmartFox stand-ins on 127.0.0.1, at the ports of the settings.</summary>
    public static void StartStandIns()
    {
        Backend = BackendStandIn.Start(ConfigAsset.Instance.GetValue<int>("BackendPort"));
        SmartFox = SmartFoxServerStandIn.Start(AlbeRixConfig.SfsPort, AlbeRixConfig.SfsZone);
        CreateGameRooms();
    }

    public static void StopStandIns()
    {
        if (Backend != null) Backend.Stop();
        if (SmartFox != null) SmartFox.Stop();
        Backend = null;
        SmartFox = null;
    }

    /// <summary>
    /// The start scene: the root object with the task queue, the notification and transaction checkers and
    /// PerpetuousObjectBehaviour (its progress HUD, wait popup and main atlas set), the screens and popups
    /// roots that GamePrivateConfig names, and the HUD (after the root, whose services it uses). Activating it runs the scripts' Awake, as a scene load does.
    /// </summary>
    public static PerpetuousObjectBehaviour BuildScene()
    {
        var root = new GameObject("PerpetuousObject");
        root.SetActive(false);
        ConfigMenus menus = ((GameObject)Resources.Load("GamePrivateConfig")).GetComponent<GamePrivateConfig>().ConfigMenus;
        Transform screens = Child(root.transform, menus.ScreensRoot);
        Transform popups = Child(root.transform, menus.PopupsRoot);

        root.AddComponent<UTaskQueue>().Id = "NotificationsQueue";
        NotificationChecker checker = root.AddComponent<NotificationChecker>();
        checker.taskQueueId = "NotificationsQueue";
        checker.period = 30000;
        root.AddComponent<TransactionChecker>();
        PerpetuousObjectBehaviour perpetuous = root.AddComponent<PerpetuousObjectBehaviour>();
        perpetuous.progressHUD = SceneObject("Scene/ProgressHUD", popups).GetComponent<ProgressHUD>();
        perpetuous.WaitPopup = SceneObject("Scene/WaitPopup", popups).GetComponent<WaitingPopUpBehaviour>();
        perpetuous.MainAtlas = root.AddComponent<UIAtlas>();
        root.SetActive(true);
        SceneObject("Scene/HUD", null);
        return perpetuous;
    }

    private static Transform Child(Transform parent, string path)
    {
        foreach (string name in path.Split('/'))
        {
            Transform child = parent.Find(name) ?? new GameObject(name).transform;
            child.parent = parent;
            parent = child;
        }
        return parent;
    }

    /// <summary>An object of the scene, kept as a prefab under Resources/Scene.</summary>
    private static GameObject SceneObject(string path, Transform parent)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
        go.name = go.name.Replace("(Clone)", "");
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    public static void Main(string[] args)
    {
        StartStandIns();
        // The avatar upload host stands on this machine: the backend stand-in answers upload_file.php
        if (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") == null)
            Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "www.gameserver.example=127.0.0.1:" + Backend.Port);
        try
        {
            BuildScene();
            FrameLoop.RunFor(3f);
            Console.Write(Show());
            Run(Console.In, Console.Out);
        }
        finally { StopStandIns(); }
    }
}
