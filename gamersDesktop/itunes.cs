/*
 * Builds a now-playing bar on a form and keeps it in step with the iTunes player through its COM
 * interface. Run must be called once with the form: it lays out a panel with title, artist,
 * elapsed and total time labels and a progress bar, then starts a half-second timer. On each tick
 * the timer scans the process list for the player, creates or drops the shared COM object, and
 * moves onto the UI thread of the open form named "Home" to set the panel's visibility and refresh
 * the labels. If the player is absent or any read in the refresh throws, the labels are hidden and
 * an idle icon is shown instead. Next, Previous, PausePlay and Stop send commands through the same
 * shared COM object.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;

using NAudio.CoreAudioApi;

using Gma.UserActivityMonitor;

using System;
using System.Diagnostics;

namespace gamersDesktop
{
    public static class itunes
    {
        /// <summary>
        /// Created when the tick finds the player running and let go when it is gone; the
        /// playback commands do nothing while it is null.
        /// </summary>
        public static iTunesLib.iTunesAppClass itu = null;
        /// <summary>
        /// Set by Run and used only to size and place the panel; the tick reaches the UI thread
        /// through the form named "Home" instead.
        /// </summary>
        public static Form mainForm = null;

        /// <summary>
        /// The controls are created once as static fields, and Run sets their Name values so that
        /// iTunesControl can look them up by key in musicPanel.Controls.
        /// </summary>
        static Panel musicPanel = new Panel();
        static Panel musicProgressBack = new Panel();
        static Panel musicProgress = new Panel();
        
        /// <summary>
        /// Added to the panel only when showIdle first runs.
        /// </summary>
        static Panel idleIcon = new Panel();

        static Label songName = new Label();
        static Label songArtist = new Label();
        static Label songTime = new Label();
        static Label songDuration = new Label();

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, which is why tick_Elapsed marshals its UI
        /// work through Invoke. The timer does not run until Run enables it.
        /// </summary>
        public static System.Timers.Timer tick = new System.Timers.Timer(500);
        /// <summary>
        /// Result of the last process scan; iTunesControl uses it to choose between the live view
        /// and the idle view.
        /// </summary>
        public static bool iTunesOpen = false;

        public static void Next()
        {
            if (itu != null)
            {
                itu.NextTrack();
            }
        }

        public static void Previous()
        {
            if (itu != null)
            {
                itu.PreviousTrack();
            }
        }

        public static void PausePlay()
        {
            if (itu != null)
            {
                itu.PlayPause();
            }
        }

        public static void Stop()
        {
            if (itu != null)
            {
                itu.Stop();
            }
        }

        /// <summary>
        /// If itu is null, reading CurrentTrack throws and the catch returns "", the same result as
        /// having no current track. A blank track name gives "Unknown".
        /// </summary>
        public static string currentSong()
        {
            try
            {
                if (itu.CurrentTrack == null)
                {
                    return "";
                }

                else
                {
                    string name = itu.CurrentTrack.Name;

                    return string.IsNullOrWhiteSpace(name) ? "Unknown" : name;

                }
            }

            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Example results are "Artist - Album", "Artist" alone, or " - Album" when only the artist
        /// is blank. When both are blank the result is "".
        /// </summary>
        public static string currentArtistAlbum()
        {
            try
            {
                if (itu.CurrentTrack == null)
                {
                    return "";
                }

                else
                {
                    string artist = itu.CurrentTrack.Artist;
                    string album = itu.CurrentTrack.Album;

                    string ar = (string.IsNullOrWhiteSpace(artist) ? "" : artist);
                    string al = (string.IsNullOrWhiteSpace(album) ? "" : " - " + album);

                    return ar + al;
                }
            }

            catch
            {
                return "";
            }
        }

        /// <summary>
        /// PlayerPosition is read as whole seconds, so 75 gives "01:15"; "00:00" is the fallback.
        /// </summary>
        public static string currentTime()
        {
            try
            {
                if (itu.CurrentTrack == null)
                {
                    return "00:00";
                }

                else
                {
                    int seconds = itu.PlayerPosition;

                    return secToReadable(seconds);
                }
            }

            catch
            {
                return "00:00";
            }
        }

        public static string currentDuration()
        {
            try
            {
                if (itu.CurrentTrack == null)
                {
                    return "00:00";
                }

                else
                {
                    int seconds = itu.CurrentTrack.Duration;

                    return secToReadable(seconds);
                }
            }

            catch
            {
                return "00:00";
            }
        }

        /// <summary>
        /// The match is case-sensitive and returns on the first hit. It accepts any process name
        /// containing "iTunes" except exactly "iTunesHelper", and skips processes whose name is
        /// empty.
        /// </summary>
        public static bool checkiTunes()
        {
            foreach (Process p in Process.GetProcesses()) {
                if (!string.IsNullOrEmpty(p.ProcessName)) {
                    if (p.ProcessName.Contains("iTunes") && p.ProcessName != "iTunesHelper") {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The form should already have its final size, because the panel is placed from the form's
        /// Width and Height at the moment of the call. The panel starts hidden until the first tick
        /// sets its visibility.
        /// </summary>
        public static void Run(Form frm)
        {
            mainForm = frm;

            musicPanel.Size = new Size(500, 50);

            // Centred horizontally, 10 px above the bottom edge. For example, a form 1280 px wide
            // gives x = 640 - 250 = 390.
            musicPanel.Location = new Point(mainForm.Width / 2 - musicPanel.Width / 2, mainForm.Height - musicPanel.Height - 10);

            musicPanel.BackgroundImage = Properties.Resources.wideCurveBox;

            musicPanel.BackgroundImageLayout = ImageLayout.Stretch;

            musicPanel.Name = "musicPanel";

            musicPanel.Visible = false;

            mainForm.Controls.Add(musicPanel);

            songName.Name = "songName";

            songName.AutoSize = false;

            // 500 - 124 - 50 = 326 px wide, which leaves room for the time labels on either side.
            // Centring gives x = 250 - 163 = 87.
            songName.Size = new Size(musicPanel.Width - 124 - 50, 22);

            songName.Location = new Point(musicPanel.Width / 2 - songName.Width / 2, 0);

            songName.Text = "";

            songName.BackColor = Color.Transparent;

            songName.TextAlign = ContentAlignment.TopCenter;

            songName.Font = new Font("Segoe UI", 12, FontStyle.Regular);

            songName.AutoEllipsis = true;

            musicPanel.Controls.Add(songName);

            songArtist.Name = "songArtist";

            songArtist.AutoSize = false;

            songArtist.Size = new Size(musicPanel.Width - 124 - 50, 18);

            // Placed just under the title with a 2 px overlap, so y = 20.
            songArtist.Location = new Point(musicPanel.Width / 2 - songArtist.Width / 2, songName.Height - 2);

            songArtist.Text = "";

            songArtist.BackColor = Color.Transparent;

            songArtist.TextAlign = ContentAlignment.TopCenter;

            songArtist.Font = new Font("Segoe UI", 8, FontStyle.Regular);

            musicPanel.Controls.Add(songArtist);

            songTime.Name = "songTime";

            songTime.AutoSize = false;

            songTime.Size = new Size(80, 22);

            // Vertically centred at y = 25 - 11 = 14, 5 px from the left edge.
            songTime.Location = new Point(5, musicPanel.Height / 2 - songTime.Height / 2);

            songTime.Text = "";

            songTime.BackColor = Color.Transparent;

            songTime.TextAlign = ContentAlignment.MiddleCenter;

            songTime.Font = new Font("Segoe UI", 12, FontStyle.Regular);

            musicPanel.Controls.Add(songTime);

            songTime.BringToFront();

            songDuration.Name = "songDuration";

            songDuration.AutoSize = false;

            songDuration.Size = new Size(80, 22);

            // x = 500 - 80 - 5 = 415, which mirrors songTime on the right.
            songDuration.Location = new Point(musicPanel.Width - songDuration.Width - 5, musicPanel.Height / 2 - songDuration.Height / 2);

            songDuration.Text = "";

            songDuration.BackColor = Color.Transparent;

            songDuration.TextAlign = ContentAlignment.MiddleCenter;

            songDuration.Font = new Font("Segoe UI", 12, FontStyle.Regular);

            musicPanel.Controls.Add(songDuration);

            songDuration.BringToFront();

            musicProgressBack.Name = "musicProgressBack";

            // Width is 500 - 80 - 80 - 20 = 320. Its x position is 5 + 80 + 5 = 90, so it spans 90
            // to 410 and ends 5 px before songDuration; y = 50 - 10 - 5 = 35.
            musicProgressBack.Size = new Size(musicPanel.Width - songTime.Width - songDuration.Width - 20, 10);

            musicProgressBack.Location = new Point(songTime.Location.X + songTime.Width + 5, musicPanel.Height - musicProgressBack.Height - 5);

            musicProgressBack.BackColor = Color.FromArgb(255, 40, 40, 40);

            musicPanel.Controls.Add(musicProgressBack);

            musicProgress.Name = "musicProgress";

            // Starts empty. At 8 px high, placed at (1, 1) inside the 10 px background, it leaves
            // a 1 px border above and below.
            musicProgress.Size = new Size(0, 8);

            musicProgress.Location = new Point(1, 1);

            musicProgress.BackColor = Color.FromArgb(255, 0, 140, 200);

            musicProgressBack.Controls.Add(musicProgress);

            // The handler is attached here, so calling Run a second time would subscribe it twice.
            tick.Elapsed += new System.Timers.ElapsedEventHandler(tick_Elapsed);

            tick.Enabled = true;
        }

        /// <summary>
        /// itu is updated before the Invoke so that iTunesControl sees the current state. An
        /// existing COM object is reused while the process stays, and it is set to null once the
        /// process is gone so that the commands stop. The empty catch swallows every failure, such
        /// as COM creation throwing or no open form named "Home"; the next tick tries again.
        /// </summary>
        public static void tick_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                iTunesOpen = checkiTunes();
                itu = iTunesOpen ? (itu ?? new iTunesLib.iTunesAppClass()) : null;

                Application.OpenForms["Home"].Invoke(new MethodInvoker(delegate
                {
                    // Visibility follows appSetting.ShowMusic on every tick, so a change to that
                    // setting shows within about half a second.
                    musicPanel.Visible = appSetting.ShowMusic;
                    iTunesControl();
                }));
            }

            catch
            {

            }
        }

        /// <summary>
        /// Splits the seconds by repeated subtraction. For example, 3725 leaves s = 5 after 62
        /// steps, and m = 62 becomes h = 1, m = 2, giving "01:02:05". Inputs under an hour drop the
        /// hour field, so 185 gives "03:05".
        /// </summary>
        static string secToReadable(int seconds)
        {
            int s = seconds;
            int m = 0;
            int h = 0;

            while (s >= 60)
            {
                s = s - 60;

                m++;
            }

            while (m >= 60)
            {
                m = m - 60;

                h++;
            }

            if (h != 0)
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
            }

            else
            {
                return string.Format("{0:D2}:{1:D2}", m, s);
            }
        }

        /// <summary>
        /// Runs on the UI thread through the Invoke in tick_Elapsed. Any exception, such as there
        /// being no current track when Duration is read, switches the panel to the idle view.
        /// </summary>
        static void iTunesControl()
        {
            if (iTunesOpen)
            {
                try
                {
                    // The icon exists in the panel only after showIdle has run once.
                    if (musicPanel.Controls["idleIcon"] != null)
                    {
                        musicPanel.Controls["idleIcon"].Hide();
                    }

                    musicPanel.Controls["songName"].Show();
                    musicPanel.Controls["songArtist"].Show();
                    musicPanel.Controls["songTime"].Show();
                    musicPanel.Controls["songDuration"].Show();
                    musicPanel.Controls["musicProgressBack"].Show();

                    musicPanel.Controls["songName"].Text = currentSong();

                    musicPanel.Controls["songArtist"].Text = currentArtistAlbum();

                    musicPanel.Controls["songTime"].Text = currentTime();
                    musicPanel.Controls["songDuration"].Text = currentDuration();

                    int iTunesTime = itu.PlayerPosition;

                    int iTunesDuration = itu.CurrentTrack.Duration;

                    // For a position of 30 s in a 240 s track, this gives 12.5 %, which is 40 px
                    // of the 320 px background.
                    double percentage = ((double)iTunesTime / iTunesDuration) * 100;

                    double width = musicPanel.Controls["musicProgressBack"].Width * (percentage / 100);

                    // Subtracts the 1 px left inset so the bar stays inside its background, and no
                    // less than 0 at the start of a track. At 50% of 320 px the width is 159. The
                    // bar lies inside musicProgressBack, so it is reached through its own field.
                    musicProgress.Size = new Size(Math.Max(0, (int)width - musicProgress.Location.X), musicProgress.Height);
                }

                catch
                {
                    showIdle();
                }
            }

            else
            {
                showIdle();
            }
        }

        /// <summary>
        /// Creates the icon on the first call and centres it at (250 - 20, 25 - 20) = (230, 5).
        /// Both the not-running branch and the catch in iTunesControl call this method, and it
        /// hides the live controls through their fields.
        /// </summary>
        static void showIdle()
        {
            if (musicPanel.Controls["idleIcon"] == null)
            {
                idleIcon.Name = "idleIcon";

                idleIcon.Size = new Size(40, 40);

                idleIcon.Location = new Point(musicPanel.Width / 2 - idleIcon.Width / 2, musicPanel.Height / 2 - idleIcon.Height / 2);

                idleIcon.BackgroundImage = Properties.Resources.musicIcon;

                idleIcon.BackgroundImageLayout = ImageLayout.Stretch;

                idleIcon.BackColor = Color.Transparent;

                musicPanel.Controls.Add(idleIcon);
            }

            idleIcon.Show();

            songName.Hide();
            songArtist.Hide();
            songTime.Hide();
            songDuration.Hide();
            musicProgressBack.Hide();
        }
    }
}
