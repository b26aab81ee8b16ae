// Stand-in for the iTunes player's COM server (iTunesLib), which needs Windows. The playlist is
// read from the text file that GAMERSDESKTOP_PLAYLIST_FILE names, one track a line as
// "name|artist|album|duration in seconds". Playback starts on the first track; the position
// advances while playing and stops at the end of the track.
using System;
using System.Collections.Generic;
using System.IO;

namespace iTunesLib
{
    public class Track
    {
        public string Name { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public int Duration { get; set; }
    }

    public class iTunesAppClass
    {
        readonly List<Track> playlist = new List<Track>();
        int index;
        bool playing = true;
        double position;
        DateTime since = DateTime.UtcNow;

        public iTunesAppClass()
        {
            string file = Environment.GetEnvironmentVariable("GAMERSDESKTOP_PLAYLIST_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('|');
                if (fields.Length == 4)
                    playlist.Add(new Track { Name = fields[0], Artist = fields[1], Album = fields[2], Duration = int.Parse(fields[3]) });
            }
        }

        public Track CurrentTrack
        {
            get { return playlist.Count == 0 ? null : playlist[index]; }
        }

        /// <summary>
        /// Whole seconds into the current track.
        /// </summary>
        public int PlayerPosition
        {
            get
            {
                double now = position + (playing ? (DateTime.UtcNow - since).TotalSeconds : 0);
                return CurrentTrack == null ? 0 : (int)Math.Min(now, CurrentTrack.Duration);
            }
        }

        void Seek(int newIndex, bool play)
        {
            if (playlist.Count > 0)
                index = (newIndex + playlist.Count) % playlist.Count;
            position = 0;
            playing = play;
            since = DateTime.UtcNow;
        }

        public void NextTrack() { Seek(index + 1, playing); }

        public void PreviousTrack() { Seek(index - 1, playing); }

        public void Stop() { Seek(index, false); }

        public void PlayPause()
        {
            position = PlayerPosition;
            playing = !playing;
            since = DateTime.UtcNow;
        }
    }
}
