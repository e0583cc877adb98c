using System;
using System.IO;
using System.Media;
using System.Text;
using NLayer;

namespace KeyMemoryGame;

public static class AudioPlayer
{
    // The player that the last call started; stopPrevious stops it before the next one starts.
    private static SoundPlayer? lastPlayer;

    /// <summary>
    /// Plays an effect from the "play" folder of the sound folder, looked up like the sound sets:
    /// three folders above the output directory first, then beside the executable.
    /// </summary>
    public static void PlaySound(string fileName, bool stopPrevious = false)
    {
        string playFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\..\\..\\sound", "play");
        if (!Directory.Exists(playFolder))
        {
            playFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sound", "play");
        }
        PlayFullPath(Path.Combine(playFolder, fileName), stopPrevious);
    }

    /// <summary>
    /// Plays a .wav or .mp3 file in the background; a file that isn't there plays nothing.
    /// SoundPlayer takes WAV only, so an .mp3 is decoded into a WAV stream first.
    /// </summary>
    public static void PlayFullPath(string fullPath, bool stopPrevious)
    {
        if (!File.Exists(fullPath)) return;

        if (stopPrevious)
        {
            lastPlayer?.Stop();
        }

        SoundPlayer player = fullPath.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)
            ? new SoundPlayer(DecodeMp3(fullPath))
            : new SoundPlayer(fullPath);
        lastPlayer = player;
        player.Play();
    }

    private static MemoryStream DecodeMp3(string path)
    {
        var pcm = new MemoryStream();
        int sampleRate, channels;
        using (var mp3 = new MpegFile(path))
        {
            sampleRate = mp3.SampleRate;
            channels = mp3.Channels;
            var buffer = new byte[16384];
            int read;
            while ((read = mp3.ReadSamplesInt16(buffer, 0, buffer.Length)) > 0)
            {
                pcm.Write(buffer, 0, read);
            }
        }

        // 44-byte RIFF header for 16-bit PCM, then the samples.
        var wav = new MemoryStream();
        using (var writer = new BinaryWriter(wav, Encoding.ASCII, true))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((int)(36 + pcm.Length));
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((int)pcm.Length);
            pcm.WriteTo(wav);
        }
        wav.Position = 0;
        return wav;
    }
}
