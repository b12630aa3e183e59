using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PredatorAbilities.Example
{
    /// <summary>
    /// Plays the host: loads the plug-in into a level, then runs it at 60 frames a second from
    /// the lines typed on standard input, printing a short report after each.
    /// </summary>
    public static class Program
    {
        static int soundsShown, eventsShown;

        public static void Main()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Level level = new Level(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.Trim();
                Key key;
                Console.WriteLine("> " + line);
                if (line == "mate on" || line == "mate off") level.MateAnnounces(line == "mate on");
                else if (line == "chat") SemiFunc.textInputActive = !SemiFunc.textInputActive;
                else if (line == "leave") SemiFunc.levelActive = false;
                else if (Enum.TryParse(line, true, out key)) level.Press(key);
                else if (line != "") Console.WriteLine("Неизвестная команда: " + line);
                level.Run(1f);
                Report(level);
            }
            UnityEngine.Object.Destroy(level.pluginObject);
            Console.WriteLine("> выгрузка плагина");
            Report(level);
        }

        static void Report(Level level)
        {
            Console.WriteLine("  время {0:0.00} с; без зрения мобов: [{1}]", Time.unscaledTime, string.Join(", ", EnemyDirector.instance.debugNoVision));
            foreach (KeyValuePair<Renderer, Material> kv in level.own)
            {
                Material m = kv.Key.sharedMaterial;
                Console.WriteLine("  {0}: {1}", kv.Value.name, m == kv.Value ? "свой материал" : m.color + " очередь " + m.renderQueue);
            }
            Renderer tint = level.camera.GetComponentsInChildren<Renderer>(true).FirstOrDefault();
            AudioLowPassFilter low = level.camera.GetComponent<AudioLowPassFilter>();
            Console.WriteLine("  голос моба {0:0.###}; дальность камеры {1}; синий оттенок {2}; дисков свечения {3}; фильтры слушателя {4}",
                level.enemyVoice.pitch, level.camera.farClipPlane,
                tint != null && tint.gameObject.activeInHierarchy ? "виден, альфа " + tint.sharedMaterial.color.a.ToString("0.00") : "скрыт",
                Host.Draws.Count, low != null && low.enabled ? "включены, срез " + low.cutoffFrequency.ToString("0") + " Гц" : "выключены");
            foreach (Host.Sound s in Host.Sounds.Skip(soundsShown)) Console.WriteLine("  звук: " + s);
            foreach (PhotonNetwork.Sent e in PhotonNetwork.SentEvents.Skip(eventsShown))
                Console.WriteLine("  отправлено: событие {0} {{{1}}} для {2}{3}", e.code, string.Join(", ", (object[])e.content), e.receivers, e.reliable ? ", надёжно" : "");
            soundsShown = Host.Sounds.Count;
            eventsShown = PhotonNetwork.SentEvents.Count;
        }
    }
}
