/*
 * Checks WavLoader.Load on a hand-built RIFF file, reading back the clip's channels, rate, frame
 * count and samples. It also checks a missing path, catching the single warning the loader writes
 * to the console.
 */
using System;
using System.IO;
using BepInEx.Logging;
using UnityEngine;
using Velvilia.PredatorAbilities;
using Xunit;

namespace PredatorAbilities.Tests
{
    public class WavLoaderTests
    {
        [Fact]
        public void DecodesSixteenBitStereoAndSkipsOtherChunks()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray());
                // 60 = 4 for "WAVE" + 24 for fmt (8 header + 16) + 12 for LIST (8 header + 3 + 1
                // pad) + 20 for data (8 header + 12).
                w.Write(4 + 24 + 12 + 20);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)2);
                w.Write(22050);
                // Byte rate is 22050 × block align 4, where 4 = 2 channels × 2 bytes.
                w.Write(22050 * 4);
                w.Write((short)4);
                w.Write((short)16);
                // An odd-sized chunk, padded to an even size.
                w.Write("LIST".ToCharArray());
                w.Write(3);
                w.Write(new byte[] { 1, 2, 3, 0 });
                w.Write("data".ToCharArray());
                // 12 bytes hold six 16-bit samples, which is three stereo frames, hence samples 3.
                w.Write(12);
                foreach (short s in new short[] { 0, 16384, -32768, 32767, 8192, -8192 }) w.Write(s);
            }

            AudioClip clip = WavLoader.Load(path, new ManualLogSource("test"));
            Assert.Equal(2, clip.channels);
            Assert.Equal(22050, clip.frequency);
            Assert.Equal(3, clip.samples);
            float[] data = new float[6];
            clip.GetData(data, 0);
            // Each sample is divided by 32768: 16384 gives 0.5, -32768 gives -1, 8192 gives 0.25,
            // and 32767 lands just under 1.
            Assert.Equal(new float[] { 0f, 0.5f, -1f, 32767f / 32768f, 0.25f, -0.25f }, data);
        }

        [Fact]
        public void AMissingFileLogsOneWarningNamingItAndGivesNull()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is swapped so the log source's output can be read, then restored in
            // finally so later tests still write to the real console.
            Console.SetOut(output);
            try
            {
                Assert.Null(WavLoader.Load(Path.Combine(Path.GetTempPath(), "missing_sound.wav"), new ManualLogSource("test")));
            }
            finally
            {
                Console.SetOut(console);
            }
            string warning = Assert.Single(output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.StartsWith("[Warning:test] Не удалось загрузить звук missing_sound.wav", warning);
        }
    }
}
