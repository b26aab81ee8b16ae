/*
 * Drives the running Home form through the shared Desktop helpers. Each test reads Home's private
 * controls by reflection, then acts on Home with key lines, file drops, clicks or edits to the
 * volume, playlist and pin files. It then polls on the UI thread until Home shows the change.
 * Several tests turn a view setting off and back on. Tests that change shared files or start
 * processes restore them in finally blocks, so later tests find the starting state.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static gamersDesktop.Tests.Desktop;

namespace gamersDesktop.Tests
{
    public class HomeTests
    {
        [Fact]
        public void StartsBorderlessOnTheSecondMonitorWithTheGearTopRight()
        {
            // Index 1 requires at least two screens. The gear is expected 24 pixels in from the
            // form's right edge, at the top.
            Rectangle second = Screen.AllScreens[1].Bounds;
            Assert.Equal(FormBorderStyle.None, Ui(() => HomeForm.FormBorderStyle));
            Assert.Equal(second, Ui(() => HomeForm.Bounds));
            Assert.Equal(new Point(second.Width - 24, 0), Ui(() => HomeForm.Controls["settings"].Location));
        }

        [Fact]
        public void ClockBlinksAndDateReadsWeekdayOrdinalMonthYearHiddenWhileOff()
        {
            Label clock = Field<Label>(HomeForm, "clockLabel");
            Label date = Field<Label>(HomeForm, "dateLabel");
            // The first wait sees the time with its colon. The second sees the same time with the
            // colon replaced by a space, so together they show the separator blinking.
            WaitFor(() => clock.Text == DateTime.Now.ToString("t"), "the clock with its separator");
            WaitFor(() => clock.Text == DateTime.Now.ToString("t").Replace(':', ' '), "the separator to blink");
            // The date must read weekday, day number with an ordinal suffix, month name and
            // four-digit year, with single spaces between them.
            Assert.Matches("^" + DateTime.Now.ToString("dddd") + @" \d{1,2}(st|nd|rd|th) " + DateTime.Now.ToString("MMMM yyyy") + "$", Ui(() => date.Text));

            // 11, 12 and 13 must take "th" although they end in 1, 2 and 3, while 22 and 31 take
            // "nd" and "st". Each date runs in a process of its own with the clock set to that
            // day.
            foreach (var day in new[] { ("01", "1st"), ("02", "2nd"), ("03", "3rd"), ("04", "4th"), ("11", "11th"), ("12", "12th"), ("13", "13th"), ("22", "22nd"), ("31", "31st") })
                Assert.Equal(day.Item2, OrdinalDayOn("2026-12-" + day.Item1));

            // Both labels must hide while ShowDateTime is off and show again once it is back on.
            HiddenWhileOff(on => appSetting.ShowDateTime = on, () => clock.Visible && date.Visible, "the clock");
        }

        /// <summary>The ordinal day that Home shows when the system clock reads the given date.</summary>
        static string OrdinalDayOn(string date)
        {
            string exe = typeof(Home).Assembly.Location;
            // GetUninitializedObject makes a Home without running its constructor, so no window is
            // created. The private instance method ordinalDay is then invoked on it and the result
            // printed.
            string expression = "print(typeof(gamersDesktop.Home).GetMethod(\"ordinalDay\", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)" +
                ".Invoke(System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(gamersDesktop.Home)), null));";
            // faketime runs the C# interpreter with the clock reading noon on the given date. The
            // program's assembly is referenced so the expression can reach Home.
            var start = new ProcessStartInfo("faketime", "\"" + date + " 12:00:00\" csharp -r:\"" + exe + "\" -e '" + expression + "'")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process p = Process.Start(start))
            {
                // The output is read to its end before waiting, so the child cannot block on a
                // full pipe. Trim removes the line break that print adds.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void CpuAndRamShowPercentRedFromEightyHiddenWhileOff()
        {
            Panel cpu = Field<Panel>(HomeForm, "cpuPanel");
            Label cpuStats = Field<Label>(HomeForm, "cpuStats");
            Label ramStats = Field<Label>(HomeForm, "ramStats");
            // "0%" counts as no reading yet, so the assertions below run on real samples.
            WaitFor(() => cpuStats.Text != "0%" && ramStats.Text != "0%", "a first reading");
            Ui(() =>
            {
                // CPU shows one decimal place and RAM a whole number. A label is red at 80 or
                // above and otherwise uses the form's colour: 80.0% is red, 79.9% is not.
                Assert.Matches(@"^\d+\.\d%$", cpuStats.Text);
                Assert.Matches(@"^\d+%$", ramStats.Text);
                foreach (Label stats in new[] { cpuStats, ramStats })
                    Assert.Equal(double.Parse(stats.Text.TrimEnd('%')) >= 80 ? Color.Red : HomeForm.ForeColor, stats.ForeColor);
            });

            HiddenWhileOff(on => appSetting.ShowResources = on, () => cpu.Visible, "the resource panels");
        }

        [Fact]
        public void SoundShowsTheVolumeAtStartAndFollowsTheVolumeKeys()
        {
            Label sound = Field<Label>(HomeForm, "soundStats");
            // Desktop writes 0.35 into the volume file before starting, which Home shows as 35%.
            Assert.Equal("35%", Ui(() => sound.Text));

            try
            {
                File.WriteAllText(VolumeFile, "0.6\nFalse");
                // Home reads the volume again only after a key, so each change to the file is
                // followed by a key line. 0.6 is then shown as 60%.
                Key("VolumeUp");
                WaitFor(() => sound.Text == "60%", "the new volume");

                File.WriteAllText(VolumeFile, "0.6\nTrue");
                Key("VolumeMute");
                WaitFor(() => sound.Text == "MUTE" && sound.ForeColor == Color.Red, "MUTE in red");
            }
            finally
            {
                // Restoring the file alone would leave MUTE on screen. The VolumeMute line makes
                // Home read the file again.
                File.WriteAllText(VolumeFile, "0.35\nFalse");
                Key("VolumeMute");
            }
            WaitFor(() => sound.Text == "35%" && sound.ForeColor == HomeForm.ForeColor, "the volume after unmuting");
        }

        [Fact]
        public void DrivesShowFreeAndTotalSpaceHiddenWhileOff()
        {
            WaitFor(() => HomeForm.Controls.OfType<filterPanel>().Any(), "a drive panel");
            filterPanel drive = Ui(() => HomeForm.Controls.OfType<filterPanel>().First());
            // The letter is the character at index 3 of the panel name. It forms the names of the
            // two child labels, "hdd" plus letter plus "Stats" or "Total".
            string letter = drive.Name.Substring(3, 1);
            Ui(() =>
            {
                Assert.Equal(letter + ":\\", drive.StartProcess);
                // Sizes have two decimal places and a unit, for example "12.34 GB".
                Assert.Matches(@"^\d+\.\d\d (B|KB|MB|GB|TB)$", drive.Controls["hdd" + letter + "Stats"].Text);
                Assert.Matches(@"^\d+\.\d\d (B|KB|MB|GB|TB)$", drive.Controls["hdd" + letter + "Total"].Text);
            });

            HiddenWhileOff(on => appSetting.ShowDrives = on, () => drive.Visible, "the drive panels");
        }

        [Fact]
        public void DroppedFilesArePinnedOnceAndTheirTilesLaunchThem()
        {
            // The only tile at load is the one from the pin file Desktop wrote before starting.
            Assert.Equal(new[] { "Start|" + StartPin }, StartTiles);

            string folder = Directory.CreateDirectory(Path.Combine(Root, "drop")).FullName;
            string game = Path.Combine(folder, "Game.txt");
            string notes = Path.Combine(folder, "Notes.txt");
            string tool = Path.Combine(folder, "tool.sh");
            string marker = Path.Combine(folder, "launched");
            string link = Path.Combine(folder, "Tool.lnk");
            File.WriteAllText(game, "");
            File.WriteAllText(notes, "");
            // Running the script creates the marker file, so the marker's existence proves the
            // launch.
            File.WriteAllText(tool, "#!/bin/sh\ntouch '" + marker + "'\n");
            Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            // Both the shortcut's target and its icon point at the script.
            File.WriteAllBytes(link, ShellLink(tool, tool));
            // An empty pin file means the drops alone make the whole list.
            File.WriteAllText(PinFile, "");

            Drop(game);
            Drop(link);
            Drop(notes);
            // Game is dropped a second time. The expected list holds it once, in first-drop order,
            // with each name taken without its extension.
            Drop(game);

            string[] pins = { "Game|" + game, "Tool|" + link, "Notes|" + notes };
            Assert.Equal(pins, File.ReadAllLines(PinFile));
            Assert.Equal(pins, Ui(() => Tiles(HomeForm)));

            // Clicking the Tool tile launches the shortcut's target, the script, and not the .lnk
            // file itself.
            Ui(() => Click(TilePanels(HomeForm).Single(p => p.Controls[0].Name == pins[1])));
            // Polls up to 100 times 100 ms, about 10 seconds, for the marker.
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker), "the shortcut's target was not launched");
        }

        [Fact]
        public void MusicBarShowsTheRunningPlayersTrackOrTheIdleIcon()
        {
            Panel bar = Ui(() => (Panel)HomeForm.Controls["musicPanel"]);
            // With no player running, the bar shows the idle icon and hides the song name.
            WaitFor(() => bar.Visible && bar.Controls["idleIcon"] != null && bar.Controls["idleIcon"].Visible && !bar.Controls["songName"].Visible, "the idle icon");

            using (Process player = StartPlayer())
            {
                try
                {
                    // Once a process named iTunes runs, the bar shows the first line of the
                    // playlist file.
                    WaitFor(() => bar.Controls["songName"].Visible && bar.Controls["songName"].Text == "First Song", "the first track");
                    Ui(() =>
                    {
                        Assert.False(bar.Controls["idleIcon"].Visible);
                        Assert.Equal("The Band - The Album", bar.Controls["songArtist"].Text);
                        // The first track's 200 seconds are shown as 03:20.
                        Assert.Equal("03:20", bar.Controls["songDuration"].Text);
                    });
                    // An ordinal string compare works because both times are zero-padded mm:ss, so
                    // "00:02" or later means at least two seconds have played. The progress bar's
                    // width must have grown as well.
                    WaitFor(() => string.CompareOrdinal(bar.Controls["songTime"].Text, "00:02") >= 0 && bar.Controls["musicProgressBack"].Controls["musicProgress"].Width >= 2, "the time and progress to advance");

                    HiddenWhileOff(on => appSetting.ShowMusic = on, () => bar.Visible, "the music bar");
                }
                finally
                {
                    // Killing the player should bring the idle icon back, which is checked after
                    // the using block.
                    player.Kill();
                }
            }
            WaitFor(() => bar.Visible && bar.Controls["idleIcon"].Visible && !bar.Controls["songName"].Visible, "the idle icon again");
        }

        [Fact]
        public void MediaKeysReachTheRunningPlayer()
        {
            Panel bar = Ui(() => (Panel)HomeForm.Controls["musicPanel"]);
            using (Process player = StartPlayer())
            {
                try
                {
                    WaitFor(() => bar.Controls["songName"].Visible && bar.Controls["songName"].Text == "First Song", "the first track");
                    // The player is already on the first track, so the next-track key should move
                    // it to the second playlist line.
                    Key("MediaNextTrack");
                    WaitFor(() => bar.Controls["songName"].Text == "Second Song", "the next track");
                }
                finally
                {
                    player.Kill();
                }
            }
        }

        /// <summary>A process named iTunes, as the music bar looks for the player.</summary>
        static Process StartPlayer()
        {
            string player = Path.Combine(Root, "iTunes");
            if (!File.Exists(player))
            {
                // A copy of sleep under the name iTunes gives a process with that name that does
                // nothing else. Later calls reuse the copy.
                File.Copy("/bin/sleep", player);
                Process.Start("chmod", "+x \"" + player + "\"").WaitForExit();
            }
            // 600 keeps the process alive for 600 seconds unless it is killed first.
            return Process.Start(player, "600");
        }

        static void Drop(string file)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { file });
            // OnDragDrop is raised directly with a FileDrop data object holding one path, as a
            // drop from a file manager would deliver it.
            Ui(() => Raise(HomeForm, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)));
        }

        /// <summary>A shell-link file with a local target path and an icon location.</summary>
        static byte[] ShellLink(string target, string icon)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            // Header: its size 0x4C and a fixed class identifier, then the link flags at offset
            // 0x14. The flags are 0x02 link info, 0x40 icon location and 0x80 Unicode strings, the
            // bits Win32.GetShortCutTarget tests.
            bytes.AddRange(BitConverter.GetBytes(0x4C));
            bytes.AddRange(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
            bytes.AddRange(BitConverter.GetBytes(0x02 | 0x40 | 0x80));
            // Zero fill from offset 0x18 up to 0x4C, where GetShortCutTarget starts reading.
            bytes.AddRange(new byte[0x4C - 0x18]);
            byte[] path = Encoding.Default.GetBytes(target + "\0");
            // Link info: its total size, then six ints giving the header size 0x1C, flag 1 for a
            // local base path, the path at 0x1C and the common suffix right after the path's
            // terminator. For a 20-byte path with its terminator, the size is 49 and the suffix
            // offset 48, where the extra 0 byte makes an empty suffix.
            bytes.AddRange(BitConverter.GetBytes(0x1C + path.Length + 1));
            foreach (int value in new[] { 0x1C, 1, 0, 0x1C, 0, 0x1C + path.Length })
                bytes.AddRange(BitConverter.GetBytes(value));
            bytes.AddRange(path);
            bytes.Add(0);
            // Because the Unicode flag is set, the icon location is a character count followed by
            // UTF-16 text, and GetShortCutTarget reads count times 2 bytes.
            bytes.AddRange(BitConverter.GetBytes((ushort)icon.Length));
            bytes.AddRange(Encoding.Unicode.GetBytes(icon));
            return bytes.ToArray();
        }
    }
}
