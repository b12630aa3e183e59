// Stand-in for the game's own classes that the plug-in reads, written for this repository. Each
// holds plain state that the host sets; the singletons are set by the host, not by Awake.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
}

public static class SemiFunc
{
    public static bool levelActive, textInputActive, multiplayer;

    public static bool RunIsLevel()
    {
        return levelActive;
    }

    public static bool NoTextInputsActive()
    {
        return !textInputActive;
    }

    public static bool IsMultiplayer()
    {
        return multiplayer;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string steamID;
    public PhotonView photonView;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public FlashlightController flashlightController;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
}

public class FlashlightController : MonoBehaviour
{
    public static FlashlightController Instance;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    public List<string> debugNoVision = new List<string>();
}

public class EnemyParent : MonoBehaviour
{
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
}

public class PhysGrabCart : MonoBehaviour
{
}

public class ItemAttributes : MonoBehaviour
{
}

public class ValuableObject : MonoBehaviour
{
}

public class CameraUtils : MonoBehaviour
{
    public static CameraUtils Instance;
    public Camera MainCamera;
}
