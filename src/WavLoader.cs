using System;
using System.IO;
using System.Text;
using BepInEx.Logging;
using UnityEngine;

namespace Velvilia.PredatorAbilities
{
    /// <summary>
    /// Reads the plug-in's RIFF/WAVE sounds into AudioClips.
    /// </summary>
    public static class WavLoader
    {
        /// <summary>
        /// Decodes PCM at 8, 16, 24 and 32 bits and 32-bit IEEE float into samples in -1..1,
        /// interleaved as in the file. Anything it cannot read logs one warning and gives null,
        /// which the plug-in plays as silence.
        /// </summary>
        public static AudioClip Load(string path, ManualLogSource log)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                    throw new InvalidDataException("это не RIFF/WAVE");

                int format = 0, channels = 0, rate = 0, bits = 0, dataPos = -1, dataLen = 0;
                int pos = 12;
                while (pos + 8 <= bytes.Length)
                {
                    string id = Encoding.ASCII.GetString(bytes, pos, 4);
                    int size = BitConverter.ToInt32(bytes, pos + 4);
                    int body = pos + 8;
                    if (id == "fmt ")
                    {
                        format = BitConverter.ToUInt16(bytes, body);
                        channels = BitConverter.ToUInt16(bytes, body + 2);
                        rate = BitConverter.ToInt32(bytes, body + 4);
                        bits = BitConverter.ToUInt16(bytes, body + 14);
                    }
                    else if (id == "data")
                    {
                        dataPos = body;
                        dataLen = Math.Min(size, bytes.Length - body);
                    }
                    // Other chunks (LIST and the like) are skipped. Chunks are padded to an even size.
                    pos = body + size + (size & 1);
                }

                bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
                bool ieee = format == 3 && bits == 32;
                if (dataPos < 0 || channels < 1 || rate < 1 || !(pcm || ieee))
                    throw new InvalidDataException("формат не поддерживается (формат " + format + ", " + bits + " бит)");

                int width = bits / 8;
                float[] samples = new float[dataLen / width / channels * channels];
                for (int i = 0; i < samples.Length; i++)
                {
                    int p = dataPos + i * width;
                    if (ieee) samples[i] = BitConverter.ToSingle(bytes, p);
                    else if (bits == 8) samples[i] = (bytes[p] - 128) / 128f;
                    else if (bits == 16) samples[i] = BitConverter.ToInt16(bytes, p) / 32768f;
                    else if (bits == 24) samples[i] = (bytes[p] | bytes[p + 1] << 8 | (sbyte)bytes[p + 2] << 16) / 8388608f;
                    else samples[i] = BitConverter.ToInt32(bytes, p) / 2147483648f;
                }

                AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples.Length / channels, channels, rate, false);
                clip.SetData(samples, 0);
                return clip;
            }
            catch (Exception e)
            {
                log.LogWarning("Не удалось загрузить звук " + Path.GetFileName(path) + ": " + e.Message);
                return null;
            }
        }
    }
}
