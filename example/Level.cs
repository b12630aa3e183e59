using System.Collections.Generic;
using BepInEx;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Velvilia.PredatorAbilities;

namespace PredatorAbilities.Example
{
    /// <summary>
    /// The host's part: loads the plug-in as BepInEx would and builds one multiplayer level as the
    /// game would have it, each object with its own material, through the stand-ins in stubs/.
    /// </summary>
    public class Level
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Every scene object's renderer with its own first material.
        /// </summary>
        public readonly Dictionary<Renderer, Material> own = new Dictionary<Renderer, Material>();
        public readonly GameObject pluginObject;
        public readonly PlayerAvatar player, mate;
        public readonly Camera camera;
        public readonly Renderer enemy, nearValuable, farValuable, cart, cartItem, nearItem, farItem;
        public readonly AudioSource enemyVoice;

        public Level(string configPath)
        {
            Host.LoadScene();
            Paths.ConfigPath = configPath;
            Keyboard.current = new Keyboard();
            pluginObject = new GameObject("BepInEx_Manager");
            pluginObject.AddComponent<Plugin>();

            SemiFunc.levelActive = true;
            SemiFunc.multiplayer = true;
            SemiFunc.textInputActive = false;
            PhotonNetwork.InRoom = true;
            PhotonNetwork.IsMasterClient = true;
            PhotonNetwork.SentEvents.Clear();
            RunManager.instance = new GameObject("Run Manager").AddComponent<RunManager>();

            player = Avatar("Player", 1, Vector3.zero);
            mate = Avatar("Teammate", 2, new Vector3(3f, 0f, 0f));
            PlayerAvatar.instance = player;
            FlashlightController.Instance = player.flashlightController;
            GameDirector.instance = new GameObject("Game Director").AddComponent<GameDirector>();
            GameDirector.instance.PlayerList.Add(player);
            GameDirector.instance.PlayerList.Add(mate);

            camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.nearClipPlane = 0.3f;
            camera.fieldOfView = 60f;
            camera.aspect = 16f / 9f;
            camera.farClipPlane = 100f;
            camera.gameObject.AddComponent<AudioListener>();
            CameraUtils.Instance = new GameObject("Camera Utils").AddComponent<CameraUtils>();
            CameraUtils.Instance.MainCamera = camera;

            enemy = Thing("Enemy", new Vector3(10f, 0f, 0f), null);
            enemyVoice = enemy.gameObject.AddComponent<AudioSource>();
            EnemyDirector.instance = new GameObject("Enemy Director").AddComponent<EnemyDirector>();
            EnemyDirector.instance.enemiesSpawned.Add(enemy.gameObject.AddComponent<EnemyParent>());

            nearValuable = Thing("Valuable 5 m", new Vector3(0f, 0f, 5f), null);
            nearValuable.gameObject.AddComponent<ValuableObject>();
            farValuable = Thing("Valuable 30 m", new Vector3(0f, 0f, 30f), null);
            farValuable.gameObject.AddComponent<ValuableObject>();
            cart = Thing("Cart", new Vector3(-6f, 0f, 0f), null);
            cart.gameObject.AddComponent<PhysGrabCart>();
            cartItem = Thing("Item in cart", new Vector3(0f, 0.5f, 0f), cart.transform);
            cartItem.gameObject.AddComponent<ItemAttributes>();
            nearItem = Thing("Item 8 m", new Vector3(0f, 0f, -8f), null);
            nearItem.gameObject.AddComponent<ItemAttributes>();
            farItem = Thing("Item 40 m", new Vector3(0f, 0f, -40f), null);
            farItem.gameObject.AddComponent<ItemAttributes>();
        }

        PlayerAvatar Avatar(string name, int actor, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            PlayerAvatar avatar = go.AddComponent<PlayerAvatar>();
            avatar.steamID = "steam-" + actor;
            avatar.photonView = go.AddComponent<PhotonView>();
            avatar.photonView.OwnerActorNr = actor;
            avatar.playerAvatarVisuals = Thing(name + " visuals", Vector3.zero, go.transform).gameObject.AddComponent<PlayerAvatarVisuals>();
            avatar.flashlightController = Thing(name + " flashlight", Vector3.zero, go.transform).gameObject.AddComponent<FlashlightController>();
            return avatar;
        }

        Renderer Thing(string name, Vector3 localPosition, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = name, color = new Color(0.5f, 0.5f, 0.5f, 1f) };
            own[renderer] = renderer.sharedMaterial;
            return renderer;
        }

        /// <summary>
        /// The key reads as pressed for one frame.
        /// </summary>
        public void Press(Key key)
        {
            Keyboard.current.Press(key);
            Host.Frame(FrameTime);
        }

        public void Run(float seconds)
        {
            for (float t = 0f; t < seconds - FrameTime / 2f; t += FrameTime) Host.Frame(FrameTime);
        }

        /// <summary>
        /// The teammate announces its cloak on or off, as its plug-in does on a toggle.
        /// </summary>
        public void MateAnnounces(bool cloaked)
        {
            PhotonNetwork.NetworkingClient.Deliver(2, 150, new object[] { cloaked, true });
        }
    }
}
