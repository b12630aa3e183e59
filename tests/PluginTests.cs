/*
 * Drives the plugin through a simulated level. Each test writes a settings text into a fresh temp
 * folder and builds a Level from it. It then presses keys, advances time with Run, and checks
 * renderer materials, the enemy no-vision list, recorded sounds, glow draws and Photon events.
 * Host.Sounds, Host.Draws, PhotonNetwork and the SemiFunc flags are static and shared, so tests
 * clear what they read (TakeSounds, SentEvents.Clear) and parallel runs are switched off. A
 * renderer counts as restored when its shared material is again the one recorded in level.own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using PredatorAbilities.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

// The engine stand-in is one world shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PredatorAbilities.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// These are the expected Look results for repainted renderers: the material colour's text
        /// followed by render queue 4000, in the same form Look builds for any material that is not
        /// the renderer's own.
        /// </summary>
        const string Red = "RGBA(1.00, 0.12, 0.05, 1.00) 4000";
        const string Green = "RGBA(0.10, 1.00, 0.20, 1.00) 4000";
        const string Yellow = "RGBA(1.00, 0.85, 0.05, 1.00) 4000";
        const string Cyan = "RGBA(0.35, 0.90, 1.00, 1.00) 4000";
        const string White = "RGBA(1.00, 1.00, 1.00, 1.00) 4000";

        /// <summary>
        /// Each call makes a new GUID-named folder, so one test's settings never reach another. The
        /// first test shows that a file written with no keys ends up holding every default once a
        /// Level loads it.
        /// </summary>
        static string NewConfigFolder(string settings)
        {
            string folder = Path.Combine(Path.GetTempPath(), "predator-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Velvilia.PredatorAbilities.cfg"), settings);
            return folder;
        }

        static Level NewLevel(string settings = "")
        {
            return new Level(NewConfigFolder(settings));
        }

        /// <summary>
        /// "own" while the renderer shows its own material, else the colour and queue it shows.
        /// </summary>
        static string Look(Level level, Renderer r)
        {
            return r.sharedMaterial == level.own[r] ? "own" : r.sharedMaterial.color + " " + r.sharedMaterial.renderQueue;
        }

        static Renderer RendererOf(Component c)
        {
            return c.GetComponent<Renderer>();
        }

        /// <summary>
        /// The ids in this list are the players enemies cannot see. In these tests "steam-1" is
        /// added by the local player's cloak and "steam-2" by the mate's announced cloak.
        /// </summary>
        static List<string> NoVision()
        {
            return EnemyDirector.instance.debugNoVision;
        }

        /// <summary>
        /// Returns the sounds recorded since the last call as "action clip" strings and empties the
        /// list. This way each assertion sees only the sounds caused by the steps since then.
        /// </summary>
        static List<string> TakeSounds()
        {
            List<string> taken = Host.Sounds.Select(s => s.action + " " + s.clip).ToList();
            Host.Sounds.Clear();
            return taken;
        }

        /// <summary>
        /// The first Level writes the defaults into the file. After the Camouflage key is rewritten
        /// to C and a new Level is built, Z no longer cloaks and C does. This shows the edited file
        /// is read again on load.
        /// </summary>
        [Fact]
        public void SettingsFileHoldsEveryDefaultAndAnEditedKeyTogglesCamouflage()
        {
            string folder = NewConfigFolder("");
            new Level(folder);
            string file = Path.Combine(folder, "Velvilia.PredatorAbilities.cfg");
            string text = File.ReadAllText(file);
            string[] defaults =
            {
                "[Keys]", "## Клавиша маскировки", "Camouflage = Z", "Thermal = X",
                "[Audio]", "Volume = 0.8", "LoopStartsEarlierBySeconds = 1", "AmbientDistortionEnabled = False", "AmbientFxPower = 0.9", "EnemyVoicePitch = 0.55",
                "[Thermal]", "TintPower = 0.75", "EnemyViewDistance = 200", "ValuableRadius = 12", "EnemyGlow = True", "EnemyGlowSize = 1.8", "ItemRadius = 15"
            };
            foreach (string line in defaults) Assert.Contains(line, text);

            File.WriteAllText(file, text.Replace("Camouflage = Z", "Camouflage = C"));
            Level level = new Level(folder);
            level.Press(Key.Z);
            Assert.Empty(NoVision());
            level.Press(Key.C);
            Assert.Equal(new[] { "steam-1" }, NoVision());
        }

        /// <summary>
        /// Timeline: 0.1 s after cloaking, the flashlight is ghosted with queue 3000 and ZTest
        /// LessEqual. After uncloaking, it still differs from its own material at 0.5 s and is back
        /// at 0.75 s, so the ghost ends between those two points.
        /// </summary>
        [Fact]
        public void CamouflageHidesThePlayerAndGhostsTheFlashlightUntilTheFlashEnds()
        {
            Level level = NewLevel();
            Renderer flashlight = RendererOf(level.player.flashlightController);
            level.Press(Key.Z);
            Assert.Equal(new[] { "steam-1" }, NoVision());
            Assert.Equal(new[] { "PlayOneShot camouflage_on" }, TakeSounds());
            level.Run(0.1f);
            Assert.Equal(3000, flashlight.sharedMaterial.renderQueue);
            Assert.Equal((int)CompareFunction.LessEqual, flashlight.sharedMaterial.GetInt("_ZTest"));

            level.Run(1f);
            level.Press(Key.Z);
            Assert.Empty(NoVision());
            Assert.Equal(new[] { "PlayOneShot camouflage_off" }, TakeSounds());
            level.Run(0.5f);
            Assert.NotEqual("own", Look(level, flashlight));
            level.Run(0.25f);
            Assert.Equal("own", Look(level, flashlight));
        }

        /// <summary>
        /// With the defaults, the tint alpha 0.75 comes from TintPower, the far clip 200 from
        /// EnemyViewDistance and the pitch 0.55 from EnemyVoicePitch. The far valuable and far item
        /// keep their own look, while the enemy gets ZTest Always. Both thermal sounds go through
        /// PlayScheduled rather than PlayOneShot.
        /// </summary>
        [Fact]
        public void ThermalVisionPaintsEachKindLowersVoicesAndSchedulesItsSounds()
        {
            Level level = NewLevel();
            level.Press(Key.X);
            Assert.Equal(Red, Look(level, level.enemy));
            Assert.Equal((int)CompareFunction.Always, level.enemy.sharedMaterial.GetInt("_ZTest"));
            Assert.Equal(Green, Look(level, level.nearValuable));
            Assert.Equal("own", Look(level, level.farValuable));
            Assert.Equal(Yellow, Look(level, level.cart));
            Assert.Equal(Yellow, Look(level, level.cartItem));
            Assert.Equal(Cyan, Look(level, level.nearItem));
            Assert.Equal("own", Look(level, level.farItem));
            Renderer tint = Assert.Single(level.camera.GetComponentsInChildren<Renderer>(false));
            Assert.Equal(0.75f, tint.sharedMaterial.color.a);
            Assert.Equal(200f, level.camera.farClipPlane);
            Assert.Equal(0.55f, level.enemyVoice.pitch, 4);
            Assert.Equal(new[] { "PlayScheduled thermalVis_enable", "PlayScheduled thermalVis_loop" }, TakeSounds().ToArray());

            // Turning thermal off puts back the pitch, shadows and tint renderer at once. It stops
            // the loop before the enable sound, then plays the disable one-shot, and every
            // material is back within 0.25 s.
            level.Run(1f);
            level.Press(Key.X);
            Assert.Equal(1f, level.enemyVoice.pitch);
            Assert.Equal(ShadowCastingMode.On, level.enemy.shadowCastingMode);
            Assert.Empty(level.camera.GetComponentsInChildren<Renderer>(false));
            Assert.Equal(new[] { "Stop thermalVis_loop", "Stop thermalVis_enable", "PlayOneShot thermalVis_disable" }, TakeSounds());
            level.Run(0.25f);
            Assert.All(level.own.Keys, r => Assert.Equal("own", Look(level, r)));
        }

        /// <summary>
        /// With LoopStartsEarlierBySeconds 1, the loop is scheduled 1.0 s after the enable sound,
        /// compared to three decimals. With 5, the loop starts at the same time as the enable sound
        /// instead of before it.
        /// </summary>
        [Fact]
        public void TheLoopStartsBeforeTheEnableSoundEndsOrWithItWhenTheClipIsShort()
        {
            Level level = NewLevel();
            level.Press(Key.X);
            Assert.Equal(1.0, Host.Sounds[1].time - Host.Sounds[0].time, 3);

            level = NewLevel("[Audio]\nLoopStartsEarlierBySeconds = 5");
            level.Press(Key.X);
            Assert.Equal(Host.Sounds[0].time, Host.Sounds[1].time);
        }

        /// <summary>
        /// All four listener filters on the camera turn on with thermal and off with it. The cutoff
        /// is checked as 3190 Hz to one decimal under the default AmbientFxPower 0.9.
        /// </summary>
        [Fact]
        public void AmbientDistortionFiltersTheListenerOnlyWhileThermalVisionIsOn()
        {
            Level level = NewLevel("[Audio]\nAmbientDistortionEnabled = true");
            level.Press(Key.X);
            Behaviour[] filters =
            {
                level.camera.GetComponent<AudioLowPassFilter>(), level.camera.GetComponent<AudioChorusFilter>(),
                level.camera.GetComponent<AudioEchoFilter>(), level.camera.GetComponent<AudioDistortionFilter>()
            };
            Assert.All(filters, f => Assert.True(f.enabled));
            Assert.Equal(3190f, level.camera.GetComponent<AudioLowPassFilter>().cutoffFrequency, 1);
            level.Press(Key.X);
            Assert.All(filters, f => Assert.False(f.enabled));
        }

        /// <summary>
        /// Half a second of thermal records 14 glow draws, each at the enemy's position (10,0,0)
        /// with queue 3995, five below the 4000 of painted materials. Once thermal is off no draws
        /// remain, and with EnemyGlow false none are made at all.
        /// </summary>
        [Fact]
        public void EnemyGlowIsDrawnEachFrameWhileThermalVisionIsOnAndEnabled()
        {
            Level level = NewLevel();
            level.Press(Key.X);
            level.Run(0.5f);
            Assert.Equal(14, Host.Draws.Count);
            Assert.All(Host.Draws, d => Assert.Equal(3995, d.material.renderQueue));
            Assert.All(Host.Draws, d => Assert.Equal(new Vector3(10f, 0f, 0f), d.matrix.position));
            level.Press(Key.X);
            Assert.Empty(Host.Draws);

            level = NewLevel("[Thermal]\nEnemyGlow = false");
            level.Press(Key.X);
            Assert.Empty(Host.Draws);
        }

        /// <summary>
        /// Cloaking sends reliable event 150 to Others with {true, true}. After 2.1 s exactly one
        /// more event follows, with only the second flag now false.
        /// </summary>
        [Fact]
        public void CloakIsSharedWithTeammates()
        {
            Level level = NewLevel();
            level.Press(Key.Z);
            PhotonNetwork.Sent first = PhotonNetwork.SentEvents[0];
            Assert.Equal(150, first.code);
            Assert.Equal(new object[] { true, true }, first.content);
            Assert.Equal(Photon.Realtime.ReceiverGroup.Others, first.receivers);
            Assert.True(first.reliable);
            int sent = PhotonNetwork.SentEvents.Count;
            level.Run(2.1f);
            Assert.Equal(new object[] { true, false }, Assert.Single(PhotonNetwork.SentEvents.Skip(sent)).content);

            Renderer mate = RendererOf(level.mate.playerAvatarVisuals);
            // Discards the local cloak sound so the mate's announcement is the single recorded
            // sound.
            TakeSounds();
            // A received announcement plays camouflage_on at the mate's position (3,0,0), ghosts
            // the mate to queue 3000 and adds steam-2. Under thermal the ghosted mate paints
            // White. When the mate uncloaks with thermal off, both changes are undone.
            level.MateAnnounces(true);
            Host.Sound sound = Assert.Single(Host.Sounds);
            Assert.Equal("PlayClipAtPoint camouflage_on", sound.action + " " + sound.clip);
            Assert.Equal(new Vector3(3f, 0f, 0f), sound.position);
            level.Run(0.25f);
            Assert.Equal(3000, mate.sharedMaterial.renderQueue);
            Assert.Contains("steam-2", NoVision());
            level.Press(Key.X);
            level.Run(0.25f);
            Assert.Equal(White, Look(level, mate));
            level.Press(Key.X);
            level.MateAnnounces(false);
            level.Run(0.25f);
            Assert.DoesNotContain("steam-2", NoVision());
            Assert.Equal("own", Look(level, mate));
        }

        /// <summary>
        /// Clearing levelActive is enough for the next frames to end both abilities and the mate's
        /// cloak. No Play sound is made, every material returns, steam-1 leaves the list and the
        /// pitch goes back to 1.
        /// </summary>
        [Fact]
        public void LeavingTheLevelTurnsBothAbilitiesOffSilently()
        {
            Level level = NewLevel();
            level.Press(Key.Z);
            level.Press(Key.X);
            level.MateAnnounces(true);
            level.Run(0.5f);
            TakeSounds();
            SemiFunc.levelActive = false;
            level.Run(1f);
            Assert.DoesNotContain(TakeSounds(), s => s.StartsWith("Play"));
            Assert.All(level.own.Keys, r => Assert.Equal("own", Look(level, r)));
            Assert.DoesNotContain("steam-1", NoVision());
            Assert.Equal(1f, level.enemyVoice.pitch);
        }

        /// <summary>
        /// Destroying the plugin object restores materials immediately, without any Run. It also
        /// stops announcements from producing sounds afterwards.
        /// </summary>
        [Fact]
        public void UnloadingRestoresEveryMaterialAndStopsEventHandling()
        {
            Level level = NewLevel();
            level.Press(Key.Z);
            level.Press(Key.X);
            level.MateAnnounces(true);
            level.Run(0.5f);
            UnityEngine.Object.Destroy(level.pluginObject);
            Assert.All(level.own.Keys, r => Assert.Equal("own", Look(level, r)));
            TakeSounds();
            level.MateAnnounces(false);
            level.MateAnnounces(true);
            Assert.Empty(TakeSounds());
        }

        /// <summary>
        /// Keys do nothing while text input is active or while no level is active. Each flag is set
        /// alone, so each condition is checked by itself.
        /// </summary>
        [Fact]
        public void KeysAreIgnoredWhileTypingAndOutsideALevel()
        {
            Level level = NewLevel();
            SemiFunc.textInputActive = true;
            level.Press(Key.Z);
            level.Press(Key.X);
            SemiFunc.textInputActive = false;
            SemiFunc.levelActive = false;
            level.Press(Key.Z);
            level.Press(Key.X);
            Assert.Empty(NoVision());
            Assert.Empty(TakeSounds());
            Assert.Equal("own", Look(level, level.enemy));
        }

        /// <summary>
        /// With ValuableRadius 12, the valuable stays green at z 13.5 and is cleared at 14. With
        /// ItemRadius 15, the item stays cyan at z -17 and is cleared at -17.5.
        /// </summary>
        [Fact]
        public void HighlightsStayUpToAHysteresisBeyondTheRadius()
        {
            Level level = NewLevel();
            level.Press(Key.X);
            level.nearValuable.transform.position = new Vector3(0f, 0f, 13.5f);
            level.nearItem.transform.position = new Vector3(0f, 0f, -17f);
            level.Run(0.5f);
            Assert.Equal(Green, Look(level, level.nearValuable));
            Assert.Equal(Cyan, Look(level, level.nearItem));
            level.nearValuable.transform.position = new Vector3(0f, 0f, 14f);
            level.nearItem.transform.position = new Vector3(0f, 0f, -17.5f);
            level.Run(0.5f);
            Assert.Equal("own", Look(level, level.nearValuable));
            Assert.Equal("own", Look(level, level.nearItem));
        }

        /// <summary>
        /// The game's 1.2 becomes the new base while thermal is on, so the next frame applies 1.2 ×
        /// 0.55 = 0.66. A later 0.9 set by the game survives turning thermal off.
        /// </summary>
        [Fact]
        public void AVoicePitchTheGameChangesBecomesTheBaseAndIsLeftOnRestore()
        {
            Level level = NewLevel();
            level.Press(Key.X);
            level.enemyVoice.pitch = 1.2f;
            level.Run(0.5f);
            Assert.Equal(0.66f, level.enemyVoice.pitch, 4);
            level.enemyVoice.pitch = 0.9f;
            level.Press(Key.X);
            Assert.Equal(0.9f, level.enemyVoice.pitch);
        }

        /// <summary>
        /// Renderers whose material uses a text, particle, UI or sprite shader are skipped one by
        /// one. The cart item is still painted yellow even though the cart itself is skipped.
        /// </summary>
        [Fact]
        public void RenderersWithTextParticleUiOrSpriteMaterialsAreNeverRepainted()
        {
            Level level = NewLevel();
            Renderer mateVisuals = RendererOf(level.mate.playerAvatarVisuals);
            Renderer mateFlashlight = RendererOf(level.mate.flashlightController);
            level.nearItem.sharedMaterial.shader = Shader.Find("TextMeshPro/Distance Field");
            level.cart.sharedMaterial.shader = Shader.Find("Particles/Standard Unlit");
            mateVisuals.sharedMaterial.shader = Shader.Find("UI/Default");
            mateFlashlight.sharedMaterial.shader = Shader.Find("Sprites/Default");
            level.Press(Key.X);
            level.Run(0.5f);
            Assert.Equal("own", Look(level, level.nearItem));
            Assert.Equal("own", Look(level, level.cart));
            Assert.Equal(Yellow, Look(level, level.cartItem));
            Assert.Equal("own", Look(level, mateVisuals));
            Assert.Equal("own", Look(level, mateFlashlight));
        }

        /// <summary>
        /// Event code 151 and a one-element 150 payload are both ignored. As a non-master, the mate
        /// is still ghosted locally, but steam-2 is not added. Outside a room, cloaking and its 2.5
        /// s aftermath send nothing.
        /// </summary>
        [Fact]
        public void PhotonEventsThatAreNotCloakChangesOrNotForThisPlayerChangeNothing()
        {
            Level level = NewLevel();
            Renderer mate = RendererOf(level.mate.playerAvatarVisuals);
            PhotonNetwork.NetworkingClient.Deliver(2, 151, new object[] { true, true });
            PhotonNetwork.NetworkingClient.Deliver(2, 150, new object[] { true });
            level.Run(0.5f);
            Assert.Empty(TakeSounds());
            Assert.Equal("own", Look(level, mate));

            PhotonNetwork.IsMasterClient = false;
            level.MateAnnounces(true);
            level.Run(0.5f);
            Assert.Equal(3000, mate.sharedMaterial.renderQueue);
            Assert.DoesNotContain("steam-2", NoVision());

            PhotonNetwork.InRoom = false;
            PhotonNetwork.SentEvents.Clear();
            level.Press(Key.Z);
            level.Run(2.5f);
            Assert.Empty(PhotonNetwork.SentEvents);
        }
    }
}
