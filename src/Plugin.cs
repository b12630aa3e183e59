/*
 * Adds two in-level toggles through a BepInEx plugin: a camouflage that keeps the local player's
 * ID in the enemy director's no-vision list and ghosts the held flashlight, and a thermal view
 * that repaints enemies, nearby valuables, carts and nearby items with flat see-through colours,
 * lays a blue tint quad in front of the camera, lowers enemy audio pitch and can filter the
 * listener's audio. Update handles the keys and the periodic rescans, and LateUpdate does the
 * per-frame camera, glow and pitch work. Each repaint records a renderer's original materials in a
 * dictionary keyed by that renderer, and a matching restore method later puts them back. In
 * multiplayer, camouflage state travels to other clients as a Photon event. The master client
 * copies every remote player's state into the no-vision list, and each client repaints other
 * players as ghosts, or as white while thermal is on.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Velvilia.PredatorAbilities
{
    /// <summary>
    /// Unity calls Awake once, then Update and LateUpdate every frame, and OnDestroy at teardown;
    /// every piece of state lives in fields of this single component.
    /// </summary>
    [BepInEx.BepInPlugin("Velvilia.PredatorAbilities", "Predator Abilities", "0.1.0")]
    public class Plugin : BepInEx.BaseUnityPlugin
    {
        /// <summary>
        /// Bound in Awake; each use reads Value afresh, so a setting changed while the game runs
        /// takes effect at its next use.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<Key> keyCamo;
        BepInEx.Configuration.ConfigEntry<Key> keyThermal;
        BepInEx.Configuration.ConfigEntry<float> sfxVolume;
        /// <summary>
        /// Read when tintMat is created and again every frame in UpdateTintQuad, where it is
        /// clamped to 0..1.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<float> blueTintAlpha;
        /// <summary>
        /// LateUpdate only ever raises the camera's far clip plane to this distance and never
        /// lowers it.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<float> thermalFarClip;
        BepInEx.Configuration.ConfigEntry<float> valuableRadius;
        BepInEx.Configuration.ConfigEntry<float> itemRadius;
        /// <summary>
        /// Subtracted from the enable clip's length to decide when the loop starts, so the two
        /// sounds overlap by this many seconds.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<float> loopEarlySeconds;
        BepInEx.Configuration.ConfigEntry<bool> ambientFx;
        BepInEx.Configuration.ConfigEntry<float> ambientFxStrength;
        /// <summary>
        /// Clamped to 0.2..1 in LateUpdate and multiplied onto each enemy audio source's original
        /// pitch.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<float> enemyVoicePitch;
        BepInEx.Configuration.ConfigEntry<bool> outlineOn;
        /// <summary>
        /// Floored at 0.5 in DrawOutlines before it multiplies the enemy's largest bounds extent.
        /// </summary>
        BepInEx.Configuration.ConfigEntry<float> outlineScale;

        /// <summary>
        /// Changed only by SetCamouflage and SetThermal, which both return early when asked for the
        /// state already held.
        /// </summary>
        bool camoOn;
        bool thermalOn;

        /// <summary>
        /// All three sit on the plugin's own GameObject. Turning thermal off stops only
        /// enableSource and loopSource, so one-shots on sfxSource, including the disable sound,
        /// still play.
        /// </summary>
        AudioSource sfxSource;
        AudioSource loopSource;
        AudioSource enableSource;
        /// <summary>
        /// Every playback path skips a null clip.
        /// </summary>
        AudioClip camoOnClip, camoOffClip, thermalEnableClip, thermalLoopClip, thermalDisableClip;

        /// <summary>
        /// Looked up lazily with Shader.Find and shared by every MakeFlatMaterial call, so it must
        /// be assigned before any material is built.
        /// </summary>
        Shader flatShader;
        /// <summary>
        /// Built once in EnsureMaterials, which treats a non-null hotMat as proof that the whole
        /// set exists.
        /// </summary>
        Material hotMat, tintMat, greenMat, yellowMat, cyanMat, orangeMat;

        /// <summary>
        /// Photon event code for camouflage state; the payload is object[] { cloaked, announce }.
        /// </summary>
        const byte EventCamo = 150;
        /// <summary>
        /// Unscaled-time deadline for the next periodic resend. These resends carry announce =
        /// false, so receivers update their state with no sound and no pulse.
        /// </summary>
        float nextBroadcast = 0f;
        /// <summary>
        /// Keyed by Photon actor number; entries are only added or overwritten.
        /// </summary>
        readonly Dictionary<int, bool> remoteCamo = new Dictionary<int, bool>();
        /// <summary>
        /// Both are created lazily on the first remote scan tick in UpdateRemotePlayers.
        /// </summary>
        Material remoteGhostMat, whiteMat;
        /// <summary>
        /// remoteOrig holds the true original materials of each repainted remote renderer;
        /// remoteState holds the look currently applied to it.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> remoteOrig = new Dictionary<Renderer, Material[]>();
        /// <summary>
        /// None is the enum default, so TryGetValue on an unknown renderer yields None, meaning
        /// untouched.
        /// </summary>
        enum RState { None, Ghost, White }
        readonly Dictionary<Renderer, RState> remoteState = new Dictionary<Renderer, RState>();
        /// <summary>
        /// Counts down from CloakAnimTime after any announced remote change. One value is shared by
        /// all remote players, so any announcement pulses them all.
        /// </summary>
        float remotePulse;
        /// <summary>
        /// Throttles the remote renderer scan to once every 0.2 seconds, while material colours
        /// still update every frame.
        /// </summary>
        float remoteTick;
        const float CloakAnimTime = 0.7f;

        /// <summary>
        /// Original materials of the local flashlight's renderers while they wear ghostMat.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> flashOriginals = new Dictionary<Renderer, Material[]>();
        Material ghostMat;
        /// <summary>
        /// Seconds left in the local cloak flash, set to CloakAnimTime by a non-silent toggle.
        /// </summary>
        float cloakAnim;

        /// <summary>
        /// orig is the pitch to return to and set is the pitch last written. When the two no longer
        /// match, code elsewhere changed the pitch.
        /// </summary>
        class PitchEntry { public float orig; public float set; }
        readonly Dictionary<AudioSource, PitchEntry> pitches = new Dictionary<AudioSource, PitchEntry>();

        /// <summary>
        /// Links each recoloured enemy renderer to its EnemyParent so that DrawOutlines can merge
        /// bounds per enemy.
        /// </summary>
        readonly Dictionary<Renderer, EnemyParent> outlineOwner = new Dictionary<Renderer, EnemyParent>();
        readonly Dictionary<Renderer, Mesh> outlineBake = new Dictionary<Renderer, Mesh>();
        /// <summary>
        /// Created on first use by UpdateTintQuad, then only shown or hidden until OnDestroy
        /// destroys it.
        /// </summary>
        GameObject tintQuad;
        /// <summary>
        /// Seconds until the next thermal rescan. SetThermal sets it to 0, so the first scan
        /// happens on the next Update.
        /// </summary>
        float scanTimer;
        /// <summary>
        /// Unit disc built once by GetGlowDisc and reused for every glow ring.
        /// </summary>
        Mesh glowDisc;
        /// <summary>
        /// Saved materials for carts painted yellow and items painted cyan. A renderer is stored in
        /// one of the two at most, because items inside carts are skipped.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> cartOriginals = new Dictionary<Renderer, Material[]>();
        readonly Dictionary<Renderer, Material[]> itemOriginals = new Dictionary<Renderer, Material[]>();

        readonly Dictionary<Renderer, Material[]> valuableOriginals = new Dictionary<Renderer, Material[]>();

        /// <summary>
        /// Enemy renderers' original materials and shadow modes, filled by ScanEnemies and emptied
        /// by RestoreEnemies.
        /// </summary>
        readonly Dictionary<Renderer, Material[]> originals = new Dictionary<Renderer, Material[]>();
        readonly Dictionary<Renderer, UnityEngine.Rendering.ShadowCastingMode> shadowModes = new Dictionary<Renderer, UnityEngine.Rendering.ShadowCastingMode>();

        /// <summary>
        /// Binds the config, loads five WAV clips from the plugin's folder, makes three 2D audio
        /// sources and subscribes to Photon events. If subscribing fails, the warning is logged and
        /// remote state is simply never received.
        /// </summary>
        void Awake()
        {
            // HideAndDontSave hides the plugin's GameObject from the hierarchy and keeps it out of
            // saving.
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            keyCamo = Config.Bind("Keys", "Camouflage", Key.Z, "Клавиша маскировки");
            keyThermal = Config.Bind("Keys", "Thermal", Key.X, "Клавиша тепловизора");
            sfxVolume = Config.Bind("Audio", "Volume", 0.8f, "Громкость звуков 0..1");
            blueTintAlpha = Config.Bind("Thermal", "TintPower", 0.75f, "Сила синего оттенка 0..1 (больше = синее)");
            thermalFarClip = Config.Bind("Thermal", "EnemyViewDistance", 200f, "Дальность видимости мобов в тепловизоре (метры)");
            valuableRadius = Config.Bind("Thermal", "ValuableRadius", 12f, "Радиус подсветки ценных предметов зелёным (метры)");
            loopEarlySeconds = Config.Bind("Audio", "LoopStartsEarlierBySeconds", 1.0f, "На сколько секунд раньше конца звука включения стартует loop");
            ambientFx = Config.Bind("Audio", "AmbientDistortionEnabled", false, "Искажение звуков окружающей среды в тепловизоре (как у Хищника)");
            ambientFxStrength = Config.Bind("Audio", "AmbientFxPower", 0.9f, "Сила искажения звуков окружения 0..1");
            enemyVoicePitch = Config.Bind("Audio", "EnemyVoicePitch", 0.55f, "Высота голоса мобов в тепловизоре (эффект гексафторида серы; меньше = ниже, 1 = без изменений)");
            outlineOn = Config.Bind("Thermal", "EnemyGlow", true, "Мягкое оранжевое свечение вокруг мобов");
            outlineScale = Config.Bind("Thermal", "EnemyGlowSize", 1.8f, "Размер свечения вокруг моба (1 = по размеру моба, 2.5 = большое облако)");
            itemRadius = Config.Bind("Thermal", "ItemRadius", 15f, "Радиус подсветки купленных вещей (мины, аптечки...) голубым (метры)");

            // Info.Location is the plugin assembly's path, so the WAV files must sit in the same
            // folder.
            string folder = Path.GetDirectoryName(Info.Location);
            camoOnClip = WavLoader.Load(Path.Combine(folder, "camouflage_on.wav"), Logger);
            camoOffClip = WavLoader.Load(Path.Combine(folder, "camouflage_off.wav"), Logger);
            thermalEnableClip = WavLoader.Load(Path.Combine(folder, "thermalVis_enable.wav"), Logger);
            thermalLoopClip = WavLoader.Load(Path.Combine(folder, "thermalVis_loop.wav"), Logger);
            thermalDisableClip = WavLoader.Load(Path.Combine(folder, "thermalVis_disable.wav"), Logger);

            // spatialBlend 0 makes the sound fully 2D. bypassListenerEffects keeps the filters
            // that SetAmbientFx adds to the listener from distorting the plugin's own sounds.
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.spatialBlend = 0f;
            sfxSource.playOnAwake = false;
            sfxSource.bypassListenerEffects = true;

            enableSource = gameObject.AddComponent<AudioSource>();
            enableSource.spatialBlend = 0f;
            enableSource.playOnAwake = false;
            enableSource.bypassListenerEffects = true;

            loopSource = gameObject.AddComponent<AudioSource>();
            loopSource.spatialBlend = 0f;
            loopSource.playOnAwake = false;
            loopSource.loop = true;
            loopSource.bypassListenerEffects = true;
            // The clip is assigned once here; SetThermal only schedules it and stops it.
            loopSource.clip = thermalLoopClip;

            try
            {
                // Removed again in OnDestroy.
                PhotonNetwork.NetworkingClient.EventReceived += OnPhotonEvent;
            }
            catch (Exception e)
            {
                Logger.LogWarning("Не удалось подписаться на сетевые события: " + e.Message);
            }

            Logger.LogInfo("Predator Abilities загружен. Z = маскировка, X = тепловизор.");
        }

        /// <summary>
        /// True only with a run manager present, a level running and a local avatar. Any exception
        /// counts as not in a level, which sends Update down its restore path.
        /// </summary>
        static bool InLevel()
        {
            try
            {
                return RunManager.instance != null && SemiFunc.RunIsLevel() && PlayerAvatar.instance != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns at once when no keyboard is present. Otherwise it updates visuals, forces both
        /// modes off outside a level, reads keys, syncs multiplayer state, then reapplies
        /// camouflage and runs the thermal scans.
        /// </summary>
        void Update()
        {
            Keyboard kb = Keyboard.current;
            if (kb == null) return;

            // Both run before the level check because each restores its own materials when not in
            // a level.
            UpdateCloakVisual();
            UpdateRemotePlayers();

            if (!InLevel())
            {
                // Silent mode plays no sound and no flash, and it broadcasts with announce =
                // false.
                if (camoOn) SetCamouflage(false, true);
                if (thermalOn) SetThermal(false, true);
                return;
            }

            // Toggle keys are ignored while any text input is active.
            if (SemiFunc.NoTextInputsActive())
            {
                if (kb[keyCamo.Value].wasPressedThisFrame) SetCamouflage(!camoOn, false);
                if (kb[keyThermal.Value].wasPressedThisFrame) SetThermal(!thermalOn, false);
            }

            if (SemiFunc.IsMultiplayer())
            {
                // Returns at once unless this client is the master client.
                HostApplyRemoteCamo();
                if (Time.unscaledTime >= nextBroadcast)
                {
                    // Example: a send at unscaledTime 10.0 schedules the next one for 12.0.
                    nextBroadcast = Time.unscaledTime + 2f;
                    BroadcastCamo(false);
                }
            }

            // Reapplied every frame, so if the ID is removed from the list elsewhere, it is back
            // one frame later.
            if (camoOn) ApplyCamouflage(true);

            if (thermalOn)
            {
                // With the 0.25 s interval at 60 fps, a full rescan runs about every 15 frames.
                scanTimer -= Time.unscaledDeltaTime;
                if (scanTimer <= 0f)
                {
                    scanTimer = 0.25f;
                    ScanEnemies();
                    // Calling it again creates the filters if they are missing and reapplies the
                    // current strength setting.
                    if (ambientFx.Value) SetAmbientFx(true);
                    ScanValuables();
                    ScanCartsAndItems();
                }
                // Runs every frame so the quad tracks the camera's current FOV and aspect.
                UpdateTintQuad();
            }
        }

        /// <summary>
        /// Toggles the local camouflage. A non-silent toggle plays its clip and starts the flash; a
        /// silent one zeroes cloakAnim so the flashlight is restored at once. Other clients get
        /// announce = !silent, so they play sound only for key toggles.
        /// </summary>
        void SetCamouflage(bool on, bool silent)
        {
            if (camoOn == on) return;
            camoOn = on;
            ApplyCamouflage(on);
            if (!silent)
            {
                PlaySfx(on ? camoOnClip : camoOffClip);
                cloakAnim = CloakAnimTime;
            }
            if (silent)
            {
                cloakAnim = 0f;
            }
            BroadcastCamo(!silent);
        }

        /// <summary>
        /// Looked up once by reflection. If either field is missing, ApplyCamouflage and
        /// HostApplyRemoteCamo do nothing.
        /// </summary>
        static readonly FieldInfo SteamIdField = typeof(PlayerAvatar).GetField("steamID", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        static readonly FieldInfo NoVisionField = typeof(EnemyDirector).GetField("debugNoVision", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Adds or removes the local player's ID in the enemy director's no-vision list. The
        /// Contains check keeps a single copy, even though Update calls this every frame while
        /// cloaked.
        /// </summary>
        void ApplyCamouflage(bool on)
        {
            if (EnemyDirector.instance == null || PlayerAvatar.instance == null) return;
            if (NoVisionField == null || SteamIdField == null) return;

            List<string> list = NoVisionField.GetValue(EnemyDirector.instance) as List<string>;
            if (list == null) return;
            string id = SteamIdField.GetValue(PlayerAvatar.instance) as string;

            if (on)
            {
                if (!list.Contains(id)) list.Add(id);
            }
            else
            {
                list.Remove(id);
            }
        }

        /// <summary>
        /// Drives the flashlight ghost effect. It is needed while cloaked or while the flash
        /// countdown runs. needed is computed before the countdown drops, so the frame on which
        /// cloakAnim reaches 0 still renders before the restore.
        /// </summary>
        void UpdateCloakVisual()
        {
            FlashlightController flashlight = FlashlightController.Instance;
            bool needed = (camoOn || cloakAnim > 0f) && flashlight != null && InLevel();
            if (cloakAnim > 0f) cloakAnim = Mathf.Max(0f, cloakAnim - Time.unscaledDeltaTime);
            if (!needed)
            {
                RestoreFlashlight();
                return;
            }

            if (ghostMat == null)
            {
                // flatShader is still null here if thermal has never been enabled.
                if (flatShader == null) flatShader = Shader.Find("Hidden/Internal-Colored");
                ghostMat = MakeFlatMaterial(new Color(0.55f, 0.85f, 1f, 0.12f), 3000);
                // Replaces MakeFlatMaterial's Always test, so walls hide the ghosted flashlight,
                // unlike the thermal highlights.
                ghostMat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
            }

            // Destroyed renderers compare equal to null under Unity's overloaded ==. They are
            // collected first because a dictionary cannot be changed while it is being enumerated.
            List<Renderer> dead = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in flashOriginals)
                if (kv.Key == null) dead.Add(kv.Key);
            foreach (Renderer r in dead)
                flashOriginals.Remove(r);

            // Only active renderers are swapped. Ones already stored are skipped, so any new child
            // renderer gets ghosted on a later frame.
            foreach (Renderer r in flashlight.GetComponentsInChildren<Renderer>(false))
            {
                if (flashOriginals.ContainsKey(r) || Skippable(r)) continue;
                Material[] mats = r.sharedMaterials;
                flashOriginals[r] = mats;
                // One ghost material per slot keeps the array length equal to the renderer's
                // submesh material count.
                Material[] ghostSet = new Material[mats.Length];
                for (int i = 0; i < ghostSet.Length; i++) ghostSet[i] = ghostMat;
                r.sharedMaterials = ghostSet;
            }

            Color bright = new Color(0.1f, 0.95f, 1f, 0.95f);
            // Alpha swings between 0.06 and 0.14 with a period of 2π/5, about 1.26 s.
            float pulse = 0.1f + 0.04f * Mathf.Sin(Time.unscaledTime * 5f);
            Color ghost = new Color(0.55f, 0.85f, 1f, pulse);
            if (cloakAnim > 0f)
            {
                // t goes from 0 to 1 as the countdown runs from 0.7 to 0; with cloakAnim = 0.35, t
                // = 0.5.
                float t = 1f - cloakAnim / CloakAnimTime;
                // Cloaking fades from bright to ghost over the full 0.7 s. Uncloaking reaches
                // bright at t = 1/3, about 0.23 s, and stays there until the restore.
                ghostMat.color = camoOn ? Color.Lerp(bright, ghost, t) : Color.Lerp(ghost, bright, Mathf.Clamp01(t * 3f));
            }
            else
            {
                ghostMat.color = ghost;
            }
        }

        /// <summary>
        /// Update calls this every frame whenever the ghost is not needed, so the empty check keeps
        /// that cheap.
        /// </summary>
        void RestoreFlashlight()
        {
            if (flashOriginals.Count == 0) return;
            foreach (KeyValuePair<Renderer, Material[]> kv in flashOriginals)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            flashOriginals.Clear();
        }

        /// <summary>
        /// Sends only while in a Photon room and in multiplayer, reliably, to every other client.
        /// Failures are logged, not thrown.
        /// </summary>
        void BroadcastCamo(bool announce)
        {
            try
            {
                if (!PhotonNetwork.InRoom || !SemiFunc.IsMultiplayer()) return;
                RaiseEventOptions opts = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
                PhotonNetwork.RaiseEvent(EventCamo, new object[] { camoOn, announce }, opts, SendOptions.SendReliable);
            }
            catch (Exception e)
            {
                Logger.LogWarning("BroadcastCamo: " + e.Message);
            }
        }

        /// <summary>
        /// Records a remote player's cloak state. An unknown sender reads as previously uncloaked,
        /// so a first announced uncloak makes no sound. Bad payload types throw inside the try and
        /// are only logged.
        /// </summary>
        void OnPhotonEvent(EventData e)
        {
            try
            {
                if (e.Code != EventCamo) return;
                object[] data = e.CustomData as object[];
                if (data == null || data.Length < 2) return;
                bool cloaked = (bool)data[0];
                bool announce = (bool)data[1];
                int sender = e.Sender;

                bool prev;
                remoteCamo.TryGetValue(sender, out prev);
                remoteCamo[sender] = cloaked;

                // Periodic resends have announce = false, so they change state without any sound
                // or pulse.
                if (announce && cloaked != prev)
                {
                    remotePulse = CloakAnimTime;
                    PlayerAvatar av = FindAvatar(sender);
                    AudioClip clip = cloaked ? camoOnClip : camoOffClip;
                    if (av != null && clip != null)
                        AudioSource.PlayClipAtPoint(clip, av.transform.position, sfxVolume.Value);
                }
            }
            catch (Exception er)
            {
                Logger.LogWarning("OnPhotonEvent: " + er.Message);
            }
        }

        /// <summary>
        /// Finds the avatar whose PhotonView owner has the given actor number. Returns null if
        /// there is no match or no GameDirector.
        /// </summary>
        static PlayerAvatar FindAvatar(int actor)
        {
            if (GameDirector.instance == null) return null;
            foreach (PlayerAvatar pa in GameDirector.instance.PlayerList)
            {
                if (pa != null && pa.photonView != null && pa.photonView.OwnerActorNr == actor)
                    return pa;
            }
            return null;
        }

        /// <summary>
        /// On the master client, mirrors each remote player's cloak state into the no-vision list.
        /// Players whose avatar cannot be found are skipped, which leaves their list entry as it
        /// was.
        /// </summary>
        void HostApplyRemoteCamo()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (EnemyDirector.instance == null || NoVisionField == null || SteamIdField == null) return;
            List<string> list = NoVisionField.GetValue(EnemyDirector.instance) as List<string>;
            if (list == null) return;
            foreach (KeyValuePair<int, bool> kv in remoteCamo)
            {
                PlayerAvatar pa = FindAvatar(kv.Key);
                if (pa == null) continue;
                string id = SteamIdField.GetValue(pa) as string;
                if (kv.Value) { if (!list.Contains(id)) list.Add(id); }
                else list.Remove(id);
            }
        }

        /// <summary>
        /// Outside a level or in single player, restores every remote renderer. Otherwise it
        /// updates both shared colours every frame, and every 0.2 s it prunes dead renderers and
        /// applies the wanted look to each other player.
        /// </summary>
        void UpdateRemotePlayers()
        {
            if (!InLevel() || !SemiFunc.IsMultiplayer() || GameDirector.instance == null)
            {
                RestoreRemote();
                return;
            }

            if (remotePulse > 0f) remotePulse = Mathf.Max(0f, remotePulse - Time.unscaledDeltaTime);
            if (remoteGhostMat != null)
            {
                Color bright = new Color(0.1f, 0.95f, 1f, 0.95f);
                Color ghost = new Color(0.55f, 0.85f, 1f, 0.1f + 0.04f * Mathf.Sin(Time.unscaledTime * 5f));
                // The pulse runs from bright back to ghost as it counts down; at remotePulse =
                // 0.35 the colour is halfway between.
                remoteGhostMat.color = remotePulse > 0f ? Color.Lerp(ghost, bright, remotePulse / CloakAnimTime) : ghost;
            }

            remoteTick -= Time.unscaledDeltaTime;
            if (remoteTick > 0f) return;
            // Example: a frame with remoteTick at -0.01 scans, then waits about 0.2 s before the
            // next scan.
            remoteTick = 0.2f;

            if (flatShader == null) flatShader = Shader.Find("Hidden/Internal-Colored");
            if (remoteGhostMat == null)
            {
                remoteGhostMat = MakeFlatMaterial(new Color(0.55f, 0.85f, 1f, 0.12f), 3000);
                remoteGhostMat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual);
            }
            // Queue 4000 with ZTest Always draws other players in white through walls while
            // thermal is on.
            if (whiteMat == null) whiteMat = MakeFlatMaterial(new Color(1f, 1f, 1f, 1f), 4000);

            List<Renderer> dead = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in remoteOrig)
                if (kv.Key == null) dead.Add(kv.Key);
            foreach (Renderer r in dead)
            {
                remoteOrig.Remove(r);
                remoteState.Remove(r);
            }

            foreach (PlayerAvatar pa in GameDirector.instance.PlayerList)
            {
                if (pa == null || pa == PlayerAvatar.instance) continue;
                bool cloaked = false;
                if (pa.photonView != null) remoteCamo.TryGetValue(pa.photonView.OwnerActorNr, out cloaked);
                // Thermal takes precedence, so a cloaked player shows white rather than ghosted
                // while thermal is on.
                RState want = thermalOn ? RState.White : (cloaked ? RState.Ghost : RState.None);

                if (pa.playerAvatarVisuals != null)
                    foreach (Renderer r in pa.playerAvatarVisuals.GetComponentsInChildren<Renderer>(false))
                        ApplyRemote(r, want);
                if (pa.flashlightController != null)
                    foreach (Renderer r in pa.flashlightController.GetComponentsInChildren<Renderer>(false))
                        ApplyRemote(r, want);
            }
        }

        /// <summary>
        /// Moves one renderer to the wanted look. Originals are saved only on the first non-None
        /// look, so a Ghost to White switch keeps the true originals. Skippable renderers get no
        /// state entry and are checked again on each tick.
        /// </summary>
        void ApplyRemote(Renderer r, RState want)
        {
            RState cur;
            remoteState.TryGetValue(r, out cur);
            if (cur == want) return;

            if (want == RState.None)
            {
                Material[] mats;
                if (remoteOrig.TryGetValue(r, out mats))
                {
                    r.sharedMaterials = mats;
                    remoteOrig.Remove(r);
                }
                remoteState.Remove(r);
                return;
            }

            if (Skippable(r)) return;
            if (!remoteOrig.ContainsKey(r)) remoteOrig[r] = r.sharedMaterials;

            Material mat = (want == RState.White) ? whiteMat : remoteGhostMat;
            // The array is sized from the stored originals, not from the currently applied
            // materials.
            Material[] set = new Material[remoteOrig[r].Length];
            for (int i = 0; i < set.Length; i++) set[i] = mat;
            r.sharedMaterials = set;
            remoteState[r] = want;
        }

        /// <summary>
        /// Restores every stored remote renderer and clears both maps. The early return keeps the
        /// per-frame call cheap when nothing is stored.
        /// </summary>
        void RestoreRemote()
        {
            if (remoteOrig.Count == 0 && remoteState.Count == 0) return;
            foreach (KeyValuePair<Renderer, Material[]> kv in remoteOrig)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            remoteOrig.Clear();
            remoteState.Clear();
        }

        /// <summary>
        /// Turning on builds the materials, enables the filters and forces a scan on the next
        /// Update, then schedules the sounds on the DSP clock. Turning off stops both sounds,
        /// disables the filters, restores every repainted renderer and pitch, and hides the tint
        /// quad.
        /// </summary>
        void SetThermal(bool on, bool silent)
        {
            if (thermalOn == on) return;
            thermalOn = on;

            if (on)
            {
                EnsureMaterials();
                SetAmbientFx(true);
                scanTimer = 0f;

                // A start 0.1 s ahead on the DSP clock gives PlayScheduled time to line the two
                // sources up.
                double startTime = AudioSettings.dspTime + 0.1;
                double loopStart = startTime;
                if (!silent && thermalEnableClip != null)
                {
                    enableSource.clip = thermalEnableClip;
                    enableSource.volume = sfxVolume.Value;
                    enableSource.PlayScheduled(startTime);
                    // Example: 110250 samples at 44100 Hz is 2.5 s. With a 1.0 s overlap the loop
                    // starts at start + 1.5; an overlap longer than the clip is clamped to start.
                    double enableLen = (double)thermalEnableClip.samples / thermalEnableClip.frequency;
                    loopStart = startTime + enableLen - loopEarlySeconds.Value;
                    if (loopStart < startTime) loopStart = startTime;
                }
                if (thermalLoopClip != null)
                {
                    loopSource.volume = sfxVolume.Value;
                    loopSource.PlayScheduled(loopStart);
                }
            }
            else
            {
                loopSource.Stop();
                enableSource.Stop();
                SetAmbientFx(false);
                RestoreEnemies();
                if (tintQuad != null) tintQuad.SetActive(false);
                if (!silent) PlaySfx(thermalDisableClip);
            }
        }

        /// <summary>
        /// Runs only once. If the flat shader is missing, it falls back to a sprite shader.
        /// </summary>
        void EnsureMaterials()
        {
            if (hotMat != null) return;

            flatShader = Shader.Find("Hidden/Internal-Colored");
            if (flatShader == null)
            {
                Logger.LogWarning("Hidden/Internal-Colored не найден, пробую Sprites/Default (сквозь стены может не работать)");
                flatShader = Shader.Find("Sprites/Default");
            }

            hotMat = MakeFlatMaterial(new Color(1f, 0.12f, 0.05f, 1f), 4000);
            greenMat = MakeFlatMaterial(new Color(0.1f, 1f, 0.2f, 1f), 4000);
            yellowMat = MakeFlatMaterial(new Color(1f, 0.85f, 0.05f, 1f), 4000);
            // Each glow ring is nearly transparent, but 14 of them overlap, so the centre builds
            // up far more orange than the rim.
            orangeMat = MakeFlatMaterial(new Color(1f, 0.5f, 0.05f, 0.09f), 3995);
            cyanMat = MakeFlatMaterial(new Color(0.35f, 0.9f, 1f, 1f), 4000);
            tintMat = MakeFlatMaterial(new Color(0.02f, 0.12f, 1f, blueTintAlpha.Value), 3990);
        }

        /// <summary>
        /// Builds an alpha-blended, unculled material with no depth write and ZTest Always, so it
        /// draws over everything. The queue orders the layers: tint 3990, glow 3995, solid
        /// highlights 4000. A higher queue draws later, so highlights sit on top of the blue tint.
        /// </summary>
        Material MakeFlatMaterial(Color c, int queue)
        {
            Material m = new Material(flatShader);
            m.hideFlags = HideFlags.HideAndDontSave;
            m.color = c;
            m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            m.SetInt("_ZWrite", 0);
            m.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
            m.renderQueue = queue;
            return m;
        }

        /// <summary>
        /// Prunes destroyed entries, then records each spawned enemy's audio sources, including
        /// inactive ones. It paints the active mesh renderers hot red and turns off their shadows.
        /// Renderers already stored are skipped, so repeated scans only touch new ones.
        /// </summary>
        void ScanEnemies()
        {
            List<Renderer> dead = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in originals)
                if (kv.Key == null) dead.Add(kv.Key);
            foreach (Renderer r in dead)
            {
                originals.Remove(r);
                outlineOwner.Remove(r);
                outlineBake.Remove(r);
                shadowModes.Remove(r);
            }

            List<AudioSource> deadAudio = new List<AudioSource>();
            foreach (KeyValuePair<AudioSource, PitchEntry> kv in pitches)
                if (kv.Key == null) deadAudio.Add(kv.Key);
            foreach (AudioSource a in deadAudio) pitches.Remove(a);

            if (EnemyDirector.instance == null) return;

            foreach (EnemyParent parent in EnemyDirector.instance.enemiesSpawned)
            {
                if (parent == null) continue;
                foreach (AudioSource a in parent.GetComponentsInChildren<AudioSource>(true))
                {
                    if (a == null || pitches.ContainsKey(a)) continue;
                    // Both start at the current pitch; LateUpdate applies the scaling.
                    pitches[a] = new PitchEntry { orig = a.pitch, set = a.pitch };
                }
                foreach (Renderer r in parent.GetComponentsInChildren<Renderer>(false))
                {
                    if (!(r is MeshRenderer) && !(r is SkinnedMeshRenderer)) continue;
                    if (originals.ContainsKey(r)) continue;

                    Material[] mats = r.sharedMaterials;
                    originals[r] = mats;
                    outlineOwner[r] = parent;

                    Material[] hot = new Material[mats.Length];
                    for (int i = 0; i < hot.Length; i++) hot[i] = hotMat;
                    r.sharedMaterials = hot;
                    // The shadow mode is saved before it is changed so RestoreEnemies can put it
                    // back.
                    shadowModes[r] = r.shadowCastingMode;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }

        /// <summary>
        /// Undoes every thermal repaint: enemies, shadow modes, valuables, carts and items. A pitch
        /// is reset only if it still equals the value last written, so a pitch changed elsewhere
        /// since the last LateUpdate is left alone.
        /// </summary>
        void RestoreEnemies()
        {
            foreach (KeyValuePair<Renderer, Material[]> kv in originals)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            originals.Clear();
            foreach (KeyValuePair<Renderer, UnityEngine.Rendering.ShadowCastingMode> kv in shadowModes)
            {
                if (kv.Key != null) kv.Key.shadowCastingMode = kv.Value;
            }
            shadowModes.Clear();
            outlineOwner.Clear();
            foreach (KeyValuePair<Renderer, Mesh> kv in outlineBake)
                if (kv.Value != null) Destroy(kv.Value);
            outlineBake.Clear();
            foreach (KeyValuePair<AudioSource, PitchEntry> kv in pitches)
            {
                if (kv.Key != null && Mathf.Approximately(kv.Key.pitch, kv.Value.set))
                    kv.Key.pitch = kv.Value.orig;
            }
            pitches.Clear();

            foreach (KeyValuePair<Renderer, Material[]> kv in valuableOriginals)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            valuableOriginals.Clear();

            foreach (KeyValuePair<Renderer, Material[]> kv in cartOriginals)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            cartOriginals.Clear();
            foreach (KeyValuePair<Renderer, Material[]> kv in itemOriginals)
            {
                if (kv.Key != null) kv.Key.sharedMaterials = kv.Value;
            }
            itemOriginals.Clear();
        }

        /// <summary>
        /// Skips anything other than mesh and skinned mesh renderers, plus any renderer with a
        /// text, particle, UI or sprite shader. Null materials and shaders are ignored in that
        /// check.
        /// </summary>
        static bool Skippable(Renderer r)
        {
            if (!(r is MeshRenderer) && !(r is SkinnedMeshRenderer)) return true;
            foreach (Material m in r.sharedMaterials)
            {
                if (m == null || m.shader == null) continue;
                string n = m.shader.name;
                if (n.Contains("TextMeshPro") || n.Contains("Particle") || n.StartsWith("UI/") || n.Contains("Sprites"))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces every material slot on each active renderer under go with mat. The first
        /// original is kept in store, so calling it again leaves painted renderers alone.
        /// </summary>
        static void Paint(GameObject go, Material mat, Dictionary<Renderer, Material[]> store)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(false))
            {
                if (store.ContainsKey(r) || Skippable(r)) continue;
                Material[] mats = r.sharedMaterials;
                store[r] = mats;
                Material[] painted = new Material[mats.Length];
                for (int i = 0; i < painted.Length; i++) painted[i] = mat;
                r.sharedMaterials = painted;
            }
        }
        /// <summary>
        /// Paints every active cart yellow regardless of distance, and items within itemRadius
        /// cyan. Items are restored only beyond 1.15 times the radius: with radius 15, they paint
        /// within 15 and revert past 17.25, so items near the edge do not flicker.
        /// </summary>
        void ScanCartsAndItems()
        {
            List<Renderer> dead = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in cartOriginals) if (kv.Key == null) dead.Add(kv.Key);
            foreach (KeyValuePair<Renderer, Material[]> kv in itemOriginals) if (kv.Key == null) dead.Add(kv.Key);
            foreach (Renderer r in dead) { cartOriginals.Remove(r); itemOriginals.Remove(r); }

            foreach (PhysGrabCart cart in UnityEngine.Object.FindObjectsByType<PhysGrabCart>(FindObjectsSortMode.None))
            {
                if (cart == null || !cart.gameObject.activeInHierarchy) continue;
                Paint(cart.gameObject, yellowMat, cartOriginals);
            }

            if (PlayerAvatar.instance == null) return;
            Vector3 center = PlayerAvatar.instance.transform.position;
            float radius = itemRadius.Value;
            float keep = radius * 1.15f;
            List<Renderer> outside = new List<Renderer>();
            // Safe to read transform here because destroyed keys were pruned above.
            foreach (KeyValuePair<Renderer, Material[]> kv in itemOriginals) if ((kv.Key.transform.position - center).magnitude > keep) outside.Add(kv.Key);
            foreach (Renderer r in outside)
            {
                r.sharedMaterials = itemOriginals[r];
                itemOriginals.Remove(r);
            }

            foreach (ItemAttributes it in UnityEngine.Object.FindObjectsByType<ItemAttributes>(FindObjectsSortMode.None))
            {
                if (it == null || !it.gameObject.activeInHierarchy) continue;
                // Items inside a cart are skipped, since Paint on the cart already covers its
                // child renderers and stored them in cartOriginals.
                if (it.GetComponentInParent<PhysGrabCart>() != null) continue;
                if ((it.transform.position - center).magnitude > radius) continue;
                Paint(it.gameObject, cyanMat, itemOriginals);
            }
        }

        /// <summary>
        /// Paints active valuables within valuableRadius green and reverts those beyond 1.15 times
        /// the radius, for example painting within 12 and reverting past 13.8.
        /// </summary>
        void ScanValuables()
        {
            List<Renderer> dead = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in valuableOriginals)
                if (kv.Key == null) dead.Add(kv.Key);
            foreach (Renderer r in dead) valuableOriginals.Remove(r);

            if (PlayerAvatar.instance == null) return;
            Vector3 center = PlayerAvatar.instance.transform.position;
            float radius = valuableRadius.Value;
            float keep = radius * 1.15f;
            List<Renderer> outside = new List<Renderer>();
            foreach (KeyValuePair<Renderer, Material[]> kv in valuableOriginals)
                if ((kv.Key.transform.position - center).magnitude > keep) outside.Add(kv.Key);
            foreach (Renderer r in outside)
            {
                r.sharedMaterials = valuableOriginals[r];
                valuableOriginals.Remove(r);
            }

            foreach (ValuableObject v in UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
            {
                if (v == null || !v.gameObject.activeInHierarchy) continue;
                if ((v.transform.position - center).magnitude > radius) continue;

                foreach (Renderer r in v.GetComponentsInChildren<Renderer>(false))
                {
                    if (!(r is MeshRenderer) && !(r is SkinnedMeshRenderer)) continue;
                    if (valuableOriginals.ContainsKey(r)) continue;

                    Material[] mats = r.sharedMaterials;
                    valuableOriginals[r] = mats;

                    Material[] green = new Material[mats.Length];
                    for (int i = 0; i < green.Length; i++) green[i] = greenMat;
                    r.sharedMaterials = green;
                }
            }
        }

        /// <summary>
        /// While thermal is on, extends the camera's far clip, draws the enemy glow and rescales
        /// enemy pitches, all after Update has run its scans.
        /// </summary>
        void LateUpdate()
        {
            if (!thermalOn) return;

            Camera cam = (CameraUtils.Instance != null) ? CameraUtils.Instance.MainCamera : Camera.main;
            if (cam != null && cam.farClipPlane < thermalFarClip.Value)
                cam.farClipPlane = thermalFarClip.Value;
            // Graphics.DrawMesh draws for one frame only, so the glow is drawn every frame.
            if (outlineOn.Value) DrawOutlines(cam);

            // With the default 0.55, an enemy source at pitch 1.0 plays at 0.55.
            float f = Mathf.Clamp(enemyVoicePitch.Value, 0.2f, 1f);
            foreach (KeyValuePair<AudioSource, PitchEntry> kv in pitches)
            {
                AudioSource a = kv.Key;
                if (a == null) continue;
                PitchEntry e = kv.Value;
                // A pitch that no longer matches set was changed elsewhere and becomes the new
                // original. Example: orig 1.0 and set 0.55; the game sets 1.2, so orig becomes 1.2
                // and set 0.66.
                if (!Mathf.Approximately(a.pitch, e.set)) e.orig = a.pitch;
                e.set = e.orig * f;
                a.pitch = e.set;
            }
        }

        /// <summary>
        /// Builds a 32-triangle fan of unit radius in the XY plane. Vertex 0 is the centre and
        /// vertices 1..32 lie on the rim; for i = 31 the last triangle wraps via (32 % 32) + 1 = 1.
        /// </summary>
        Mesh GetGlowDisc()
        {
            if (glowDisc != null) return glowDisc;
            const int seg = 32;
            Vector3[] verts = new Vector3[seg + 1];
            int[] tris = new int[seg * 3];
            verts[0] = Vector3.zero;
            for (int i = 0; i < seg; i++)
            {
                float ang = (float)i / seg * Mathf.PI * 2f;
                verts[i + 1] = new Vector3(Mathf.Cos(ang), Mathf.Sin(ang), 0f);
                tris[i * 3] = 0;
                tris[i * 3 + 1] = i + 1;
                tris[i * 3 + 2] = (i + 1) % seg + 1;
            }
            glowDisc = new Mesh();
            glowDisc.hideFlags = HideFlags.HideAndDontSave;
            glowDisc.vertices = verts;
            glowDisc.triangles = tris;
            return glowDisc;
        }

        /// <summary>
        /// Merges the bounds of enabled, active renderers per enemy and skips enemies more than 150
        /// m away. It then draws 14 camera-facing discs, shrinking from 0.98 × size to 0.1 × size.
        /// Example: extents (1, 2, 0.5) with scale 1.8 give size 3.6.
        /// </summary>
        void DrawOutlines(Camera cam)
        {
            if (cam == null) return;

            Dictionary<EnemyParent, Bounds> combined = new Dictionary<EnemyParent, Bounds>();
            foreach (KeyValuePair<Renderer, EnemyParent> kv in outlineOwner)
            {
                Renderer r = kv.Key;
                if (r == null || kv.Value == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                Bounds b;
                if (combined.TryGetValue(kv.Value, out b))
                {
                    b.Encapsulate(r.bounds);
                    combined[kv.Value] = b;
                }
                else
                {
                    combined[kv.Value] = r.bounds;
                }
            }

            Mesh disc = GetGlowDisc();

            Quaternion toCam = cam.transform.rotation;
            foreach (KeyValuePair<EnemyParent, Bounds> kv in combined)
            {
                Bounds b = kv.Value;
                if ((b.center - cam.transform.position).sqrMagnitude > 150f * 150f) continue;
                float size = Mathf.Max(b.extents.x, b.extents.y, b.extents.z) * Mathf.Max(0.5f, outlineScale.Value);

                const int rings = 14;
                for (int i = 0; i < rings; i++)
                {
                    float t = (i + 1) / (float)rings;
                    float s = size * (1.05f - t * 0.95f);
                    Matrix4x4 m = Matrix4x4.TRS(b.center, toCam, new Vector3(s, s, 1f));
                    // Drawn on layer 0 for every camera, without casting or receiving shadows.
                    Graphics.DrawMesh(disc, m, orangeMat, 0, null, 0, null, false, false);
                }
            }
        }

        /// <summary>
        /// Keeps the tint quad just beyond the near plane, sized to the view frustum there plus a
        /// 1.3 margin. Example: near 0.1, FOV 60 and aspect 16/9 give dist 0.15, h ≈ 0.173 and w ≈
        /// 0.308. It is re-parented every frame to whichever camera is current.
        /// </summary>
        void UpdateTintQuad()
        {
            Camera cam = (CameraUtils.Instance != null) ? CameraUtils.Instance.MainCamera : Camera.main;
            if (cam == null) return;

            if (tintQuad == null)
            {
                tintQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
                tintQuad.name = "PredatorThermalTint";
                // The primitive's collider is destroyed so the quad takes no part in physics.
                Collider col = tintQuad.GetComponent<Collider>();
                if (col != null) Destroy(col);
                tintQuad.hideFlags = HideFlags.HideAndDontSave;
                tintQuad.GetComponent<Renderer>().sharedMaterial = tintMat;
                tintQuad.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            tintQuad.SetActive(true);

            tintMat.color = new Color(0.02f, 0.12f, 1f, Mathf.Clamp01(blueTintAlpha.Value));

            float dist = cam.nearClipPlane + 0.05f;
            float h = 2f * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = h * cam.aspect;

            Transform t = tintQuad.transform;
            t.SetParent(cam.transform, false);
            t.localPosition = new Vector3(0f, 0f, dist);
            t.localRotation = Quaternion.identity;
            t.localScale = new Vector3(w * 1.3f, h * 1.3f, 1f);
        }

        /// <summary>
        /// Added once to the listener's GameObject and then toggled only through enabled.
        /// </summary>
        AudioLowPassFilter fxLow;
        AudioChorusFilter fxChorus;
        AudioEchoFilter fxEcho;
        AudioDistortionFilter fxDist;

        /// <summary>
        /// Applies the audio distortion only when the config option is on. If no AudioListener
        /// exists, nothing happens. Example at strength 0.9: cutoff = lerp(22000, 1100, 0.9) = 3190
        /// Hz and resonance Q = 4.15. With on false, values are still written but every filter is
        /// disabled.
        /// </summary>
        void SetAmbientFx(bool on)
        {
            on = on && ambientFx.Value;

            if (on && fxLow == null)
            {
                AudioListener listener = FindFirstObjectByType<AudioListener>();
                if (listener == null) return;
                GameObject go = listener.gameObject;
                fxLow = go.AddComponent<AudioLowPassFilter>();
                fxChorus = go.AddComponent<AudioChorusFilter>();
                fxEcho = go.AddComponent<AudioEchoFilter>();
                fxDist = go.AddComponent<AudioDistortionFilter>();
            }
            if (fxLow == null) return;

            float k = Mathf.Clamp01(ambientFxStrength.Value);
            fxLow.cutoffFrequency = Mathf.Lerp(22000f, 1100f, k);
            fxLow.lowpassResonanceQ = 1f + 3.5f * k;

            fxChorus.dryMix = 0.6f;
            fxChorus.wetMix1 = 0.8f * k;
            fxChorus.wetMix2 = 0.6f * k;
            fxChorus.wetMix3 = 0f;
            fxChorus.delay = 25f;
            fxChorus.rate = 0.8f;
            fxChorus.depth = 0.9f * k;

            fxEcho.delay = 70f;
            fxEcho.decayRatio = 0.55f * k;
            fxEcho.wetMix = 0.55f * k;
            fxEcho.dryMix = 1f;

            fxDist.distortionLevel = 0.6f * k;

            fxLow.enabled = on;
            fxChorus.enabled = on;
            fxEcho.enabled = on;
            fxDist.enabled = on;
        }

        /// <summary>
        /// One-shot on the 2D source at the configured volume.
        /// </summary>
        void PlaySfx(AudioClip clip)
        {
            if (clip == null) return;
            sfxSource.PlayOneShot(clip, sfxVolume.Value);
        }

        /// <summary>
        /// On teardown, restores the flashlight, remote players and all thermal repaints,
        /// unsubscribes from Photon events and destroys the tint quad.
        /// </summary>
        void OnDestroy()
        {
            RestoreFlashlight();
            RestoreRemote();
            try { PhotonNetwork.NetworkingClient.EventReceived -= OnPhotonEvent; } catch { }
            RestoreEnemies();
            if (tintQuad != null) Destroy(tintQuad);
        }
    }
}
