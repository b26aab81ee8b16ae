// Stand-in for NAudio.CoreAudioApi, whose audio endpoint needs Windows COM. The default endpoint's
// volume is read on each call from the text file that GAMERSDESKTOP_VOLUME_FILE names: the first
// line is the volume from 0 to 1, the second "True" when muted. With no file: full volume, not
// muted.
using System;
using System.Globalization;
using System.IO;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow { Render }

    public enum Role { Multimedia }

    public class MMDeviceEnumerator
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return new MMDevice();
        }
    }

    public class MMDevice
    {
        public AudioEndpointVolume AudioEndpointVolume { get; } = new AudioEndpointVolume();
    }

    public class AudioEndpointVolume
    {
        static string[] Read()
        {
            string file = Environment.GetEnvironmentVariable("GAMERSDESKTOP_VOLUME_FILE");
            return string.IsNullOrEmpty(file) || !File.Exists(file) ? new string[0] : File.ReadAllLines(file);
        }

        public float MasterVolumeLevelScalar
        {
            get
            {
                string[] lines = Read();
                return lines.Length > 0 ? float.Parse(lines[0].Trim(), CultureInfo.InvariantCulture) : 1f;
            }
        }

        public bool Mute
        {
            get
            {
                string[] lines = Read();
                return lines.Length > 1 && bool.Parse(lines[1].Trim());
            }
        }
    }
}
