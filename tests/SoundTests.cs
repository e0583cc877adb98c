/*
 * Checks which file each card value plays by reading AudioPlayer's private lastPlayer after every
 * press. Clearing lastPlayer first means null stands for a press that played nothing. An .mp3
 * player is recognised by its Stream and a .wav player by its SoundLocation. The decoded WAV
 * header and samples are then read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using Xunit;

namespace KeyMemoryGame.Tests;

public class SoundTests
{
    private static readonly FieldInfo LastPlayer = typeof(AudioPlayer).GetField("lastPlayer", BindingFlags.NonPublic | BindingFlags.Static)!;

    /// <summary>Writes the set テスト音 of the given .wav count, with the test's .mp3 when asked.</summary>
    private static string[] WriteSoundSet(int wavCount, bool withMp3)
    {
        string folder = Path.Combine(Ui.SoundFolder, "テスト音");
        if (Directory.Exists(Ui.SoundFolder)) Directory.Delete(Ui.SoundFolder, true);
        Directory.CreateDirectory(folder);
        string tone = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tone");
        // Copies the test tone once for each .wav wanted, named 0.wav, 1.wav and so on, so every
        // file in the set is distinct.
        for (int i = 0; i < wavCount; i++) File.Copy(tone + ".wav", Path.Combine(folder, $"{i}.wav"));
        if (withMp3) File.Copy(tone + ".mp3", Path.Combine(folder, "tone.mp3"));
        SettingsManager.SelectedSoundFolder = "テスト音";
        return Directory.GetFiles(folder);
    }

    /// <summary>Presses both cards of every value, and gives what each press played: null for nothing.</summary>
    private static SoundPlayer?[][] PlayEveryPair(FunctionKeyGameTests.Game game)
    {
        // Answers No to the box after the sixth pair, so the game closes rather than dealing
        // again.
        var caption = Ui.AnswerMessageBox("No");
        var played = Enumerable.Range(0, 6).Select(value =>
        {
            var pair = Ui.PairOf(game, value).Select(card =>
            {
                // Resets the player before each press, so a press that plays nothing reads back as
                // null instead of the previous player.
                LastPlayer.SetValue(null, null);
                game.PressCard(card);
                return (SoundPlayer?)LastPlayer.GetValue(null);
            }).ToArray();
            Ui.Settle(game);
            return pair;
        }).ToArray();
        // A caption shows the end-of-game box appeared, meaning all six pairs were cleared.
        Assert.NotNull(caption());
        return played;
    }

    [Fact]
    public void EachValuePlaysOneFileOfTheSetAndAnMp3IsDecodedToWav() => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = true;
        string[] files = WriteSoundSet(5, true);
        var game = FunctionKeyGameTests.Start();
        string missing = files.First(f => f.EndsWith("0.wav"));
        // Five .wav files plus one .mp3 cover six values. Deleting 0.wav leaves one value whose
        // file is gone, and PlayFullPath returns early for it.
        File.Delete(missing);

        var played = PlayEveryPair(game);

        // The deleted file's value plays nothing; the other five each play their own file.
        Assert.Single(played, pair => pair.All(p => p == null));
        // Turns each player into a label: "mp3" for a player built on a decoded stream, otherwise
        // the path it plays.
        var sounds = played.Where(pair => pair[0] != null).Select(pair => pair.Select(p => p!.Stream != null ? "mp3" : p!.SoundLocation).ToArray()).ToArray();
        // Both cards of a value must play the same file.
        Assert.All(sounds, pair => Assert.Equal(pair[0], pair[1]));
        // The labels must match the remaining files one for one, so each file belongs to exactly
        // one value.
        Assert.Equal(files.Except(new[] { missing }).Select(f => f.EndsWith(".mp3") ? "mp3" : f).OrderBy(s => s), sounds.Select(pair => pair[0]).OrderBy(s => s));

        // A copy, so the reads here don't move the stream that the player is reading.
        var wav = new MemoryStream(((MemoryStream)played.First(pair => pair[0]?.Stream != null)[0]!.Stream).ToArray());
        var reader = new BinaryReader(wav);
        Assert.Equal("RIFF", new string(reader.ReadChars(4)));
        // Offset 20 holds the format (1 is PCM), then the channel count and the sample rate. The
        // test tone is expected to be mono at 8000 Hz.
        wav.Position = 20;
        Assert.Equal(new object[] { (short)1, (short)1, 8000 }, new object[] { reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt32() });
        wav.Position = 40;
        int length = reader.ReadInt32();
        // The data length at offset 40 must equal everything after the 44-byte header.
        Assert.Equal(wav.Length - 44, length);
        // At least one 16-bit sample must go above 1000 in size, so a header over silence would
        // fail.
        Assert.Contains(Enumerable.Range(0, length / 2).Select(_ => reader.ReadInt16()), s => Math.Abs(s) > 1000);
    });

    /// <summary>
    /// Sound turned off with six files, or sound on with only five files for six values: either way
    /// no press may play anything.
    /// </summary>
    [Theory]
    [InlineData(false, 6)]
    [InlineData(true, 5)]
    public void WithSoundOffOrTooFewFilesNoCardHasAFile(bool enableCustomSound, int wavCount) => Ui.Run(() =>
    {
        SettingsManager.EnableCustomSound = enableCustomSound;
        WriteSoundSet(wavCount, false);
        var game = FunctionKeyGameTests.Start();

        Assert.All(PlayEveryPair(game).SelectMany(pair => pair), p => Assert.Null(p));
    });
}
