// Stand-in for the Xam.Plugin.SimpleAudioPlayer package: the speaker is the Serilog log.
using System;
using System.IO;
using System.Text;
using Serilog;

namespace Plugin.SimpleAudioPlayer;

public static class CrossSimpleAudioPlayer
{
    public static SimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
}

public class SimpleAudioPlayer
{
    int channels, sampleRate, bits, dataLength;

    /// <summary>Reads the WAV header (RIFF/WAVE, fmt and data chunks); false when the stream is no WAV.</summary>
    public bool Load(Stream audioStream)
    {
        channels = sampleRate = bits = dataLength = 0;
        try
        {
            using var reader = new BinaryReader(audioStream, Encoding.ASCII, leaveOpen: true);
            if (new string(reader.ReadChars(4)) != "RIFF")
                return Invalid();
            reader.ReadInt32();
            if (new string(reader.ReadChars(4)) != "WAVE")
                return Invalid();
            while (dataLength == 0)
            {
                var id = new string(reader.ReadChars(4));
                var size = reader.ReadInt32();
                if (id == "fmt ")
                {
                    reader.ReadInt16();
                    channels = reader.ReadInt16();
                    sampleRate = reader.ReadInt32();
                    reader.ReadBytes(6);
                    bits = reader.ReadInt16();
                    reader.ReadBytes(size - 16 + (size & 1));
                }
                else if (id == "data")
                    dataLength = size;
                else
                    reader.ReadBytes(size + (size & 1));
            }
            return channels > 0 && sampleRate > 0 && bits > 0 || Invalid();
        }
        catch (EndOfStreamException)
        {
            return Invalid();
        }
    }

    public void Play()
    {
        if (dataLength == 0)
        {
            Log.Warning("Brak wczytanego dźwięku do odtworzenia");
            return;
        }
        var seconds = (double)dataLength / (sampleRate * channels * (bits / 8.0));
        var comma = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," };
        Log.Information("Odtwarzam dźwięk: {Channels} {ChannelWord:l}, {SampleRate} Hz, {Seconds:l} s",
            channels, channels == 1 ? "kanał" : channels < 5 ? "kanały" : "kanałów", sampleRate, seconds.ToString("0.##", comma));
    }

    bool Invalid()
    {
        channels = sampleRate = bits = dataLength = 0;
        Log.Warning("Dźwięk nie jest plikiem WAV");
        return false;
    }
}
