/*
 * Runs a borderless form that fills one chosen monitor and shows several things: pinned program
 * tiles, CPU, RAM and sound tiles, a clock and date, and one tile per ready drive. Pins live in a
 * text file under the roaming AppData folder, one "name|path" line each. Dropping files appends
 * lines to it, and buildUI turns the lines into clickable tiles. Home_Load must build the CPU,
 * RAM, sound and clock controls before it starts three BackgroundWorkers, because the workers
 * update those controls. Each worker restarts itself from its completed handler, so it loops, and
 * does all control work through Invoke on the form found by the name "Home". Global key hooks send
 * media keys to itunes while iTunesOpen is true, and refresh the sound tile on volume keys.
 */
using Gma.UserActivityMonitor;
using Microsoft.VisualBasic.Devices;
using NAudio.CoreAudioApi;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace gamersDesktop
{
    /// <summary>
    /// The workers find this form through Application.OpenForms["Home"], which works only because
    /// InitializeComponent sets Name to "Home".
    /// </summary>
    public class Home : Form
    {
        /// <summary>
        /// The first NextValue on "% Processor Time" returns 0, so resourceMonitor_DoWork takes a
        /// throwaway reading, waits, and then reads again.
        /// </summary>
        private PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
        /// <summary>
        /// Reports free memory in megabytes, so RamUsedPercent converts the total from bytes to
        /// megabytes before it compares the two.
        /// </summary>
        private PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes");

        /// <summary>
        /// Holds the drives that were ready on the last hddMonitor pass, ordered by letter from Z
        /// towards A. The next pass checks this old list to find tiles it must dispose, then
        /// replaces the list.
        /// </summary>
        private List<DriveInfo> activeDrives = new List<DriveInfo>();
        private Panel cpuPanel, ramPanel, soundPanel;

        private Label cpuStats,
                      cpuName,
                      ramName,
                      ramStats,
                      clockLabel,
                      dateLabel,
                      soundName,
                      soundStats;

        /// <summary>
        /// Each worker is created and started in Home_Load and restarted by its own
        /// RunWorkerCompleted handler.
        /// </summary>
        private BackgroundWorker resourceMonitor,
                                 hddMonitor,
                                 timeKeeper;

        /// <summary>
        /// The x-coordinate of the right edge for the next new drive tile. It starts at the form
        /// width and drops by 80 px for each tile created. RepositionHDD keeps its own local copy
        /// and does not change this field.
        /// </summary>
        private int right;

        /// <summary>
        /// Starts at -1, which DateTime.Second (0 to 59) can never equal, so the first timeKeeper
        /// pass always writes the clock.
        /// </summary>
        private int currentSecond = -1;

        /// <summary>
        /// Gates the media-key handling in both key hooks.
        /// </summary>
        private bool iTunesOpen { get { return itunes.iTunesOpen; } }

        private List<FileInfo> programs = new List<FileInfo>();

        private Color[] definedColours = {
                Color.FromArgb(200, 0, 0),
                Color.Orange,
                Color.FromArgb(0, 0, 200),
                Color.FromArgb(50, 175, 50),
                Color.FromArgb(100, 100, 100)
            };
        /// <summary>
        /// Each line of this file is "name|full path", where the name is the file name without its
        /// extension.
        /// </summary>
        private string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "gamersDesktop", "pinList.lst");

        /// <summary>
        /// Null until the first timeKeeper pass, so that pass always writes the date label.
        /// </summary>
        private string currentDate;

        /// <summary>
        /// The warning colour: it is used for CPU or RAM at 80% or more, drives at or under 10%
        /// free, and mute. ForeColor is the normal colour restored otherwise.
        /// </summary>
        private Color baseColour = Color.Red;
        /// <summary>
        /// Created and hidden once here. The settings button opens a fresh Settings form on each
        /// click and does not use this instance.
        /// </summary>
        private Settings settingsDialog = new Settings();

        private IContainer components = null;

        /// <summary>
        /// PositionScreen must run after InitializeComponent, because it replaces the designer size
        /// with the monitor bounds. The right field is read only after that, so drive tiles start
        /// at the monitor's right edge.
        /// </summary>
        public Home()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();

            PositionScreen();
            settingsDialog.Hide();
            right = Width;

            AllowDrop = true;
            DragEnter += Home_DragEnter;
            DragDrop += Home_DragDrop;
        }
        private void Home_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get the Copy effect. Anything else keeps the None effect, and
            // DragDrop does not fire for it.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void Home_DragDrop(object sender, DragEventArgs e)
        {
            // A drop of several files calls AddToDesktop for each one, so the tiles are rebuilt
            // once per file.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            foreach (string file in files)
                AddToDesktop(file);
        }


        /// <summary>
        /// Creates the folder and an empty list file if they are missing, then reads every line so
        /// it can check for a duplicate before appending. For example, dropping C:\Games\x.lnk
        /// produces the line "x|C:\Games\x.lnk".
        /// </summary>
        private void AddToDesktop(string fileLocation)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            if (!File.Exists(filePath))
                using (StreamWriter sw = new StreamWriter(filePath)) { sw.Write(""); }

            List<string> pinList = new List<string>();

            using (StreamReader sr = new StreamReader(filePath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    pinList.Add(line);
                }
            }

            string fileName = Path.GetFileNameWithoutExtension(fileLocation);

            // The match is on the exact string, so the same path with different letter case adds a
            // second line.
            if (pinList.Contains(fileName + "|" + fileLocation)) return;

            // A newline goes first only when the file already had lines, so an empty file does not
            // start with a blank line.
            File.AppendAllText(filePath, (pinList.Count > 0 ? Environment.NewLine : "") + fileName + "|" + fileLocation);

            // Rebuilds every pin tile from the file, not just the new one.
            buildUI(true);
        }

        void PositionScreen()
        {
            //Get the monitor size and store it in the settings file
            if (Properties.Settings.Default.MoniorCount == -1)
            {
                //Set the default screen as to the second, if it exists
                var screenToSelect = Screen.AllScreens.Length > 1 ? Screen.AllScreens[1] : Screen.AllScreens[0];
                // A stored 2 selects AllScreens[1], the same screen picked above. A stored 1
                // selects AllScreens[0].
                Properties.Settings.Default.MoniorCount = Screen.AllScreens.Length > 1 ? 2 : 1;
                Properties.Settings.Default.MonitorSize = screenToSelect.Bounds.Size;
            }

            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                // MoniorCount is 1-based, so a stored value of 1 places the form on
                // AllScreens[0]. A value beyond the screen count leaves the form where it was.
                if (i + 1 == Properties.Settings.Default.MoniorCount)
                {
                    // Uses Bounds rather than WorkingArea, so the form also covers the area under
                    // the taskbar.
                    Location = new Point(Screen.AllScreens[i].Bounds.Left, Screen.AllScreens[i].Bounds.Top);
                    Size = new Size(Screen.AllScreens[i].Bounds.Width, Screen.AllScreens[i].Bounds.Height);
                }
            }
        }
        /// <summary>
        /// Builds a 75x75 tile 5 px from the bottom-left corner, with a 24 px title strip and a 51
        /// px value area. buildRAM and buildSound position their tiles from cpuPanel, so this
        /// method must run first.
        /// </summary>
        void buildCPU()
        {
            cpuPanel = new Panel();
            cpuPanel.Name = "cpuBorder";
            cpuPanel.Size = new Size(75, 75);
            // On a 1080 px tall form, Y = 1080 - 75 - 5 = 1000.
            cpuPanel.Location = (new Point(5, Height - cpuPanel.Height - 5));
            cpuPanel.BackColor = Color.FromArgb(255, 17, 17, 17);
            cpuPanel.BackgroundImage = gamersDesktop.Properties.Resources.curveBox;
            cpuPanel.BackgroundImageLayout = ImageLayout.Stretch;
            Controls.Add(cpuPanel);

            cpuName = new Label();
            cpuName.Name = "cpuName";
            cpuName.Text = "CPU";
            cpuName.AutoSize = false;
            cpuName.BackColor = Color.Transparent;
            cpuName.Size = new Size(cpuPanel.Width, 24);
            cpuName.Location = new Point(0, 0);
            cpuName.TextAlign = ContentAlignment.MiddleCenter;
            cpuPanel.Controls.Add(cpuName);

            cpuStats = new Label();
            cpuStats.Name = "cpuStats";
            cpuStats.Text = "0%";
            cpuStats.AutoSize = false;
            cpuStats.BackColor = Color.Transparent;
            cpuStats.Size = new Size(cpuPanel.Width, cpuPanel.Height - cpuName.Height);
            cpuStats.Location = new Point(0, cpuName.Height);
            cpuStats.TextAlign = ContentAlignment.MiddleCenter;
            cpuPanel.Controls.Add(cpuStats);
        }

        /// <summary>
        /// Builds a tile in the same layout as the CPU tile, on the same row, 80 px to its right.
        /// </summary>
        void buildRAM()
        {
            ramPanel = new Panel();
            ramPanel.Name = "cpuBorder";
            ramPanel.Size = new Size(75, 75);
            // With the CPU tile at X = 5, this one sits at 5 + 75 + 5 = 85.
            ramPanel.Location = (new Point(cpuPanel.Location.X + ramPanel.Width + 5, cpuPanel.Location.Y));
            ramPanel.BackColor = Color.FromArgb(255, 17, 17, 17);
            ramPanel.BackgroundImage = gamersDesktop.Properties.Resources.curveBox;
            ramPanel.BackgroundImageLayout = ImageLayout.Stretch;
            Controls.Add(ramPanel);

            ramName = new Label();
            ramName.Name = "ramName";
            ramName.Text = "RAM";
            ramName.AutoSize = false;
            ramName.BackColor = Color.Transparent;
            ramName.Size = new Size(ramPanel.Width, 24);
            ramName.Location = new Point(0, 0);
            ramName.TextAlign = ContentAlignment.MiddleCenter;
            ramPanel.Controls.Add(ramName);

            ramStats = new Label();
            ramStats.Name = "ramStats";
            ramStats.Text = "0%";
            ramStats.AutoSize = false;
            ramStats.BackColor = Color.Transparent;
            ramStats.Size = new Size(ramPanel.Width, ramPanel.Height - ramName.Height);
            ramStats.Location = new Point(0, cpuName.Height);
            ramStats.TextAlign = ContentAlignment.MiddleCenter;
            ramPanel.Controls.Add(ramStats);
        }

        /// <summary>
        /// Builds a 250x50 clock and a 300x30 date label, both centred horizontally. On a 1080 px
        /// tall form the clock covers Y 440 to 490 and the date covers Y 495 to 525.
        /// </summary>
        void buildDateTime()
        {
            clockLabel = new Label();
            clockLabel.AutoSize = false;
            clockLabel.Size = new Size(250, 50);
            clockLabel.Text = DateTime.Now.ToString("t");
            clockLabel.TextAlign = ContentAlignment.MiddleCenter;
            // The clock is centred horizontally and placed 100 px above the vertical centre.
            clockLabel.Location = new Point(Width / 2 - clockLabel.Width / 2, Height / 2 - clockLabel.Height - 50);
            clockLabel.Font = new Font("Segoe UI", 30, FontStyle.Bold);
            clockLabel.BackColor = Color.Transparent;
            Controls.Add(clockLabel);

            dateLabel = new Label();
            dateLabel.AutoSize = false;
            dateLabel.Size = new Size(300, 30);
            // Gives the weekday name, the ordinal day from ordinalDay, the full month name and the
            // four-digit year. timeKeeper rebuilds this string with the same format, so the two
            // must stay in step.
            dateLabel.Text = string.Format("{1:dddd} {0} {1:MMMM} {1:yyyy}", ordinalDay(), DateTime.Now);
            dateLabel.TextAlign = ContentAlignment.MiddleCenter;
            // The date sits at Height/2 + 30 - 75, which is Height/2 - 45. That leaves 5 px below
            // the clock's bottom edge at Height/2 - 50.
            dateLabel.Location = new Point(Width / 2 - dateLabel.Width / 2, Height / 2 + dateLabel.Height - 75);
            dateLabel.Font = new Font("Segoe UI", 14, FontStyle.Regular);
            dateLabel.BackColor = Color.Transparent;
            Controls.Add(dateLabel);
        }

        /// <summary>
        /// Builds the third tile of the row, 80 px right of the RAM tile, at X = 165. Its text
        /// starts as "0%" and is replaced by Home_Load and the volume key handlers.
        /// </summary>
        void buildSound()
        {
            soundPanel = new Panel();
            soundPanel.Name = "soundPanel";
            soundPanel.Size = new Size(75, 75);
            soundPanel.Location = (new Point(ramPanel.Location.X + soundPanel.Width + 5, cpuPanel.Location.Y));
            soundPanel.BackColor = Color.FromArgb(255, 17, 17, 17);
            soundPanel.BackgroundImage = gamersDesktop.Properties.Resources.curveBox;
            soundPanel.BackgroundImageLayout = ImageLayout.Stretch;
            Controls.Add(soundPanel);

            soundName = new Label();
            soundName.Name = "soundName";
            soundName.Text = "Sound";
            soundName.AutoSize = false;
            soundName.BackColor = Color.Transparent;
            soundName.Size = new Size(soundPanel.Width, 24);
            soundName.Location = new Point(0, 0);
            soundName.TextAlign = ContentAlignment.MiddleCenter;
            soundPanel.Controls.Add(soundName);

            soundStats = new Label();
            soundStats.Name = "soundStats";
            soundStats.Text = "0%";
            soundStats.AutoSize = false;
            soundStats.BackColor = Color.Transparent;
            soundStats.Size = new Size(soundPanel.Width, soundPanel.Height - soundName.Height);
            soundStats.Location = new Point(0, ramName.Height);
            soundStats.TextAlign = ContentAlignment.MiddleCenter;
            soundPanel.Controls.Add(soundStats);

        }

        /// <summary>
        /// When rebuild is false (first load) it also builds the settings button. In both cases it
        /// reads the pin file and lays out one 50x50 tile per usable line, starting 10 px from the
        /// top-left corner.
        /// </summary>
        void buildUI(bool rebuild)
        {
            //Build Settings
            if (!rebuild)
            {
                Panel buttonSettings = new Panel();
                buttonSettings.Name = "settings";
                buttonSettings.BackgroundImage = gamersDesktop.Properties.Resources.settings;
                buttonSettings.BackgroundImageLayout = ImageLayout.Center;
                buttonSettings.Size = new Size(24, 24);
                // Placed in the top-right corner of the form.
                buttonSettings.Location = new Point(Width - buttonSettings.Width, 0);
                buttonSettings.MouseClick += (sender, e) =>
                {
                    Settings sd = new Settings();
                    sd.StartPosition = FormStartPosition.Manual;
                    sd.Show();
                    // Location is set after Show with a Manual start position, which centres the
                    // dialog on this form using its real width.
                    sd.Location = new Point(Location.X + (Width / 2 - sd.Width / 2), Location.Y + (Height / 2 - sd.Height / 2));
                };
                Controls.Add(buttonSettings);
            }
            else
            {
                // On rebuild only the pin tiles are removed; the settings button is built once and
                // stays.
                // The matches are copied first, because Dispose removes each one from Controls.
                foreach (Panel toRemove in Controls.OfType<Panel>().Where(p => p.Name == "PinnedPanel").ToArray())
                    toRemove.Dispose();
            }

            List<string> pinList = new List<string>();

            // A missing file simply yields no tiles.
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        pinList.Add(line);
                    }
                }
            }

            int startY = 10;
            int startX = 10;
            foreach (string fileString in pinList)
            {
                // Skips any line that does not split into exactly two parts, blank lines included.
                if (fileString.Split('|').Length != 2) continue;
                // This local hides the filePath field inside the loop, so from here it means the
                // pinned target, not the list file.
                string filePath = fileString.Split('|')[1];
                // A pin whose file has gone is skipped on screen but stays in the list file.
                if (!File.Exists(filePath)) continue;

                // Element 0 of the result replaces the path that is launched, and element 1 is the
                // icon source.
                string[] data = Win32.GetShortCutTarget(filePath);
                filePath = data[0];
                string iconPath = data[1];

                Panel borderPanel = new Panel();

                borderPanel.Size = new Size(50, 50);
                borderPanel.Location = new Point(startX, startY);
                borderPanel.BackColor = Color.Transparent;
                borderPanel.BackgroundImage = gamersDesktop.Properties.Resources.curveBox;
                borderPanel.BackgroundImageLayout = ImageLayout.Stretch;
                // The lambda captures the filePath declared inside this iteration, so each tile
                // launches its own target.
                borderPanel.MouseClick += (sender, e) =>
                {
                    Process.Start(filePath);
                };
                borderPanel.Cursor = Cursors.Hand;
                borderPanel.Name = "PinnedPanel";
                Controls.Add(borderPanel);

                PictureBox pictureBox = new PictureBox();

                pictureBox.Size = new Size(50, 50);
                pictureBox.Location = new Point(0, 0);
                // The extension test is case-sensitive, so only ".ico" takes the icon branch. When
                // iconPath is null, GetBigImage gets the launch path instead.
                pictureBox.BackgroundImage = Path.GetExtension(iconPath) == ".ico" ?
                                Icon.ExtractAssociatedIcon(iconPath).ToBitmap() :
                                Win32.GetBigImage(iconPath ?? filePath, new Size(32, 32));
                pictureBox.BackgroundImageLayout = ImageLayout.Center;
                pictureBox.MouseClick += (sender, e) =>
                {
                    Process.Start(filePath);
                };
                // Holds the raw "name|path" line from the file.
                pictureBox.Name = fileString;
                borderPanel.Controls.Add(pictureBox);



                // Tiles fill a column downwards and start a new column 60 px to the right once
                // another tile would come within 100 px of the bottom of this form, which fills the
                // chosen monitor.
                if (startY + (borderPanel.Height * 2) >= Height - 100)
                {
                    // On a 1080 px tall form the wrap happens when startY + 100 >= 980. Tiles
                    // therefore sit at Y 10, 70 and so on up to 910, sixteen per column, before X
                    // moves on by 60.
                    startY = 10;
                    startX += borderPanel.Width + 10;
                }
                else
                    startY += borderPanel.Height + 10;

                // Set from appSetting.ShowPinned when the tile is built. A hidden tile still keeps
                // its slot in the layout.
                borderPanel.Visible = appSetting.ShowPinned;
            }
        }

        /// <summary>
        /// Runs on a worker thread and touches controls only inside Invoke. The first Invoke shows
        /// or hides the three resource tiles according to appSetting.ShowResources. The second
        /// takes a CPU reading averaged over about one second, then writes the CPU and RAM values.
        /// </summary>
        private void resourceMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            // With no open form the pass just ends, and the completed handler starts the next one.
            if (Application.OpenForms.Count == 0)
            {
                Application.DoEvents();
                return;
            }

            Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
            {

                if (appSetting.ShowResources)
                {
                    if (!cpuPanel.Visible)
                        cpuPanel.Show();
                    if (!ramPanel.Visible)
                        ramPanel.Show();
                    if (!soundPanel.Visible)
                        soundPanel.Show();
                }
                else
                {
                    if (cpuPanel.Visible)
                        cpuPanel.Hide();
                    if (ramPanel.Visible)
                        ramPanel.Hide();
                    if (soundPanel.Visible)
                        soundPanel.Hide();
                }



            }));

            Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
            {
                cpuCounter.NextValue();
                // This wait of 100 x 10 ms runs on the UI thread inside Invoke. DoEvents keeps
                // painting and input going during it.
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                float cpuValue = cpuCounter.NextValue();

                // One decimal place, so 37.46 shows as "37.5%".
                cpuStats.Text = Math.Round(cpuValue, 1).ToString("0.0") + "%";
                ramStats.Text = Convert.ToString(RamUsedPercent()) + "%";

                // The threshold applies to the rounded value, so 79.96 becomes 80.0 and switches
                // to the warning colour.
                cpuStats.ForeColor = Math.Round(cpuValue, 1) >= 80 ? baseColour : ForeColor;
                // RamUsedPercent samples the counter again, so the colour threshold can use a
                // slightly different reading from the text shown above.
                ramStats.ForeColor = RamUsedPercent() >= 80 ? baseColour : ForeColor;
            }));
        }

        /// <summary>
        /// Waits until IsBusy clears and then starts the worker again, which turns the single-shot
        /// BackgroundWorker into an endless loop. RunWorkerAsync throws if the worker is still
        /// busy.
        /// </summary>
        private void resourceMonitor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            while (resourceMonitor.IsBusy)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }
            resourceMonitor.RunWorkerAsync();
        }

        /// <summary>
        /// Each pass works in this order. It shows or hides the drive tiles by
        /// appSetting.ShowDrives and stops if they are hidden. It waits about one second and
        /// disposes tiles for drives that are no longer ready. It then rebuilds the ready-drive
        /// list, creates or updates one tile per drive, and repositions them.
        /// </summary>
        private void hddMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Application.OpenForms["Home"] == null) return;
            Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
            {
                // The "hdd" substring in the name picks out drive tiles, whose names look like
                // "hddCPanel".
                foreach (Panel p in Controls.OfType<Panel>().Where(p => p.Name.Contains("hdd")))
                {
                    p.Visible = appSetting.ShowDrives;
                }
            }));


            // While drives are hidden, nothing refreshes, but the existing tiles remain.
            if (!appSetting.ShowDrives) return;

            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(10);
            }

            foreach (DriveInfo hdd in activeDrives)
            {
                // Checks the old list against the drive's live state. For "C:\" the tile name is
                // "hdd" + "C" + "Panel".
                if (!hdd.IsReady)
                {
                    Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
                    {
                        if (Application.OpenForms["Home"].Controls["hdd" + hdd.Name.Substring(0, 1) + "Panel"] != null)
                            Application.OpenForms["Home"].Controls["hdd" + hdd.Name.Substring(0, 1) + "Panel"].Dispose();
                    }));
                }
            }

            // The order runs from Z towards A, for example E, D, C. RepositionHDD places the first
            // one at the right edge, so the tiles read C, D, E from left to right.
            activeDrives = DriveInfo.GetDrives().Where(d => d.IsReady).OrderByDescending(d => d.Name.Substring(0, 1)).ToList();
            RepositionHDD();
            // The empty catch swallows any failure for one drive, including one from Invoke. That
            // drive is skipped until the next pass.
            foreach (DriveInfo hdd in activeDrives)
            {
                string name = hdd.Name.Substring(0, 1);
                try
                {
                    Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
                    {
                        if (Application.OpenForms["Home"].Controls["hdd" + name + "Panel"] == null)
                        {
                            filterPanel newHDDPanel = new filterPanel();
                            newHDDPanel.Name = "hdd" + name + "Panel";
                            newHDDPanel.Size = new Size(75, 75);
                            newHDDPanel.Location = new Point(right - newHDDPanel.Width - 5, Height - newHDDPanel.Height - 5);
                            newHDDPanel.BackColor = Color.Transparent;
                            newHDDPanel.BackgroundImage = gamersDesktop.Properties.Resources.curveBox;
                            newHDDPanel.BackgroundImageLayout = ImageLayout.Stretch;
                            newHDDPanel.Cursor = Cursors.Hand;
                            // Holds the drive root, such as "C:\". Clicking the tile or any of its
                            // labels passes it to Process.Start.
                            newHDDPanel.StartProcess = name + ":\\";
                            newHDDPanel.MouseClick += (se, er) =>
                            {
                                Process.Start(newHDDPanel.StartProcess);
                            };
                            Controls.Add(newHDDPanel);

                            Label newHDDName = new Label();
                            newHDDName.Name = "hdd" + name + "Name";
                            newHDDName.Size = new Size(newHDDPanel.Width, 24);
                            newHDDName.Location = new Point(0, 0);
                            newHDDName.Text = name.Substring(0, 1);
                            newHDDName.TextAlign = ContentAlignment.MiddleCenter;
                            newHDDName.MouseClick += (se, er) =>
                            {
                                Process.Start(newHDDPanel.StartProcess);
                            };
                            newHDDPanel.Controls.Add(newHDDName);

                            Label newHDDStat = new Label();
                            newHDDStat.Name = "hdd" + name + "Stats";
                            newHDDStat.Size = new Size(newHDDPanel.Width, 20);
                            // Layout inside the 75 px tile: the name covers Y 0 to 24 and the free
                            // space starts at Y 34. The total label is (75 - 24) / 2 = 25 high at
                            // Y 34 - 10 + 25 = 49.
                            newHDDStat.Location = new Point(0, newHDDName.Height + 10);
                            newHDDStat.Text = GetDriveSpace(hdd.AvailableFreeSpace);
                            newHDDStat.TextAlign = ContentAlignment.MiddleCenter;
                            newHDDStat.Font = new Font(Font.FontFamily, 10, Font.Style);
                            newHDDStat.MouseClick += (se, er) =>
                            {
                                Process.Start(newHDDPanel.StartProcess);
                            };
                            newHDDPanel.Controls.Add(newHDDStat);

                            Label newHDDTotal = new Label();
                            newHDDTotal.Name = "hdd" + name + "Total";
                            newHDDTotal.Size = new Size(newHDDPanel.Width, (newHDDPanel.Height - newHDDName.Height) / 2);
                            newHDDTotal.Location = new Point(0, newHDDStat.Location.Y - 10 + newHDDTotal.Height);
                            newHDDTotal.Text = GetDriveSpace(hdd.TotalSize);
                            newHDDTotal.TextAlign = ContentAlignment.MiddleCenter;
                            newHDDTotal.Font = new Font(Font.FontFamily, 8, Font.Style);
                            newHDDTotal.MouseClick += (se, er) =>
                            {
                                Process.Start(newHDDPanel.StartProcess);
                            };
                            newHDDPanel.Controls.Add(newHDDTotal);

                            // Each new tile moves the field 80 px left. RepositionHDD then sets
                            // the final positions.
                            right -= newHDDPanel.Width + 5;
                        }
                        else
                        {
                            // An existing tile is found by its name, and its three labels by their
                            // "hddXName", "hddXStats" and "hddXTotal" names.
                            Panel newHDDPanel = (Panel)Application.OpenForms["Home"].Controls["hdd" + name + "Panel"];
                            Label newHDDName = (Label)newHDDPanel.Controls["hdd" + name + "Name"];
                            Label newHDDStat = (Label)newHDDPanel.Controls["hdd" + name + "Stats"];
                            Label newHDDTotal = (Label)newHDDPanel.Controls["hdd" + name + "Total"];

                            newHDDName.Text = name;
                            newHDDStat.Text = GetDriveSpace(hdd.AvailableFreeSpace);
                            newHDDTotal.Text = GetDriveSpace(hdd.TotalSize);

                            // Uses the warning colour when free space is at most 10% of the total,
                            // for example 50 GB or less on a 500 GB drive. Only this update branch
                            // sets the colour, so a new tile shows it from the following pass.
                            newHDDStat.ForeColor = hdd.AvailableFreeSpace <= ((hdd.TotalSize * 10) / 100) ? baseColour : ForeColor;
                        }

                        // This call is already on the UI thread here, and Invoke runs straight
                        // through on the owning thread.
                        RepositionHDD();
                    }));
                }
                catch { }

            }

        }

        /// <summary>
        /// Uses the same restart loop as the resource monitor.
        /// </summary>
        private void hddMonitor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            while (hddMonitor.IsBusy)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }
            hddMonitor.RunWorkerAsync();
        }
        /// <summary>
        /// Lays out the tiles right to left in activeDrives order, 80 px apart, keeping their Y.
        /// The local right shadows the field and starts at Width on every call. On a 1920 px wide
        /// form the tiles land at X 1840, 1760, 1680 and so on.
        /// </summary>
        void RepositionHDD()
        {
            int right = Width;
            if (Application.OpenForms.Count == 0) return;
            Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
            {
                foreach (DriveInfo hdd in activeDrives)
                {
                    if (Application.OpenForms["Home"].Controls["hdd" + hdd.Name.Substring(0, 1) + "Panel"] != null)
                    {
                        Panel driveControl = (Panel)Application.OpenForms["Home"].Controls["hdd" + hdd.Name.Substring(0, 1) + "Panel"];
                        driveControl.Location = new Point(right - driveControl.Width - 5, driveControl.Location.Y);
                        right -= driveControl.Width + 5;
                    }
                }
            }));
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 and counts the steps to choose the unit.
        /// For example, 500,107,862,016 bytes gives "465.76 GB", and 0 gives "0.00 B".
        /// </summary>
        string GetDriveSpace(double space)
        {
            string[] metrics = { "B", "KB", "MB", "GB", "TB" };
            int metricDepth = 0;

            while (space >= 1024)
            {
                space /= 1024;
                metricDepth++;
            }

            return space.ToString("0.00") + " " + metrics[metricDepth];
        }

        /// <summary>
        /// Days 11 to 13 fall through to the default and read "11th", "12th" and "13th".
        /// </summary>
        string ordinalDay()
        {
            switch (DateTime.Now.Day)
            {
                case 1:
                case 21:
                case 31:
                    return DateTime.Now.Day + "st";
                case 2:
                case 22:
                    return DateTime.Now.Day + "nd";
                case 3:
                case 23:
                    return DateTime.Now.Day + "rd";
                default:
                    return DateTime.Now.Day + "th";
            }
        }

        /// <summary>
        /// Converts the total from bytes to megabytes to match the counter, then rounds the used
        /// share to a whole percent. With 16,384 MB total and 4,096 MB free, (12,288 / 16,384) *
        /// 100 = 75.
        /// </summary>
        float RamUsedPercent()
        {
            float ramAvailable = ramCounter.NextValue();
            float total = new ComputerInfo().TotalPhysicalMemory;

            total = (total / 1024) / 1024;

            return (float)Math.Round(((total - ramAvailable) / total) * 100);
        }

        /// <summary>
        /// Subscribes the global key hooks, then builds the tiles in dependency order: CPU, RAM,
        /// clock, sound, then pins. Only after that does it start the three workers, which expect
        /// those controls to exist. It then calls itunes.Run with this form and shows the first
        /// sound reading.
        /// </summary>
        private void Home_Load(object sender, EventArgs e)
        {
            HookManager.KeyDown += KeyboardHook_KeyDown;
            HookManager.KeyUp += KeyboardHook_KeyUp;

            buildCPU();
            buildRAM();
            buildDateTime();
            buildSound();
            buildUI(false);

            resourceMonitor = new BackgroundWorker();
            resourceMonitor.DoWork += resourceMonitor_DoWork;
            resourceMonitor.RunWorkerCompleted += resourceMonitor_RunWorkerCompleted;
            resourceMonitor.RunWorkerAsync();

            hddMonitor = new BackgroundWorker();
            hddMonitor.DoWork += hddMonitor_DoWork;
            hddMonitor.RunWorkerCompleted += hddMonitor_RunWorkerCompleted;
            hddMonitor.RunWorkerAsync();

            timeKeeper = new BackgroundWorker();
            // Each pass waits until some form is open, updates the clock and date on the UI
            // thread, and sleeps 200 ms. The completed handler restarts it, so it runs about five
            // times a second.
            timeKeeper.DoWork += (se, er) =>
            {
                while (Application.OpenForms.Count == 0)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
                {
                    clockLabel.Visible = appSetting.ShowDateTime;
                    dateLabel.Visible = appSetting.ShowDateTime;
                    if (currentSecond != DateTime.Now.Second)
                    {
                        // Once per change of second, the separator toggles between ':' and a
                        // space, so the colon blinks with a two-second period. This happens only
                        // when the culture's short time pattern contains ':'.
                        clockLabel.Text = clockLabel.Text.Contains(":") ? DateTime.Now.ToString("t").Replace(':', ' ') : DateTime.Now.ToString("t");
                        currentSecond = DateTime.Now.Second;
                    }
                    // The date string is rebuilt every pass, but the label is written only when it
                    // differs, that is on the first pass and when the day changes.
                    if (currentDate != string.Format("{1:dddd} {0} {1:MMMM} {1:yyyy}", ordinalDay(), DateTime.Now))
                    {
                        dateLabel.Text = string.Format("{1:dddd} {0} {1:MMMM} {1:yyyy}", ordinalDay(), DateTime.Now);
                        currentDate = string.Format("{1:dddd} {0} {1:MMMM} {1:yyyy}", ordinalDay(), DateTime.Now);
                    }
                }));

                Thread.Sleep(200);
            };
            timeKeeper.RunWorkerCompleted += (se, er) =>
            {
                // Restarts straight away with no IsBusy wait.
                timeKeeper.RunWorkerAsync();
            };
            timeKeeper.RunWorkerAsync();

            itunes.Run(this);

            var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            // Reads the default playback device for the multimedia role. MasterVolumeLevelScalar
            // runs from 0 to 1, so 0.35 shows as "35%".
            var device = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
            var mute = device.AudioEndpointVolume.Mute;
            var vol = device.AudioEndpointVolume.MasterVolumeLevelScalar;

            soundStats.Text = mute ? "MUTE" : (vol * 100).ToString("0") + "%";
            soundStats.ForeColor = mute ? baseColour : ForeColor;


        }

        /// <summary>
        /// While iTunesOpen is true, the four media keys call the matching itunes method and are
        /// marked Handled. Volume and mute keys refresh the sound tile on key-up regardless of
        /// itunes.
        /// </summary>
        private void KeyboardHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (iTunesOpen)
            {
                switch (e.KeyCode)
                {
                    case Keys.MediaNextTrack:
                        itunes.Next();
                        e.Handled = true;
                        break;
                    case Keys.MediaPlayPause:
                        itunes.PausePlay();
                        e.Handled = true;
                        break;
                    case Keys.MediaPreviousTrack:
                        itunes.Previous();
                        e.Handled = true;
                        break;
                    case Keys.MediaStop:
                        itunes.Stop();
                        e.Handled = true;
                        break;
                }
            }

            Console.WriteLine(e.KeyCode);
            switch (e.KeyCode)
            {
                case Keys.VolumeDown:
                case Keys.VolumeUp:
                    UpdateVolume();
                    e.Handled = true;
                    break;
                case Keys.VolumeMute:
                    UpdateMute();
                    e.Handled = true;
                    break;
            }

        }

        /// <summary>
        /// Volume keys also refresh on key-down, so a held key keeps the tile current. Mute does
        /// nothing here and is handled on key-up. While iTunesOpen is true, the media keys are
        /// marked Handled on key-down as well as on key-up.
        /// </summary>
        private void KeyboardHook_KeyDown(object sender, KeyEventArgs e)
        {


            switch (e.KeyCode)
            {
                case Keys.VolumeDown:
                case Keys.VolumeUp:
                    UpdateVolume();
                    break;
                case Keys.VolumeMute:
                    break;
            }

            if (iTunesOpen)
            {
                switch (e.KeyCode)
                {
                    case Keys.MediaNextTrack:
                    case Keys.MediaPreviousTrack:
                    case Keys.MediaStop:
                    case Keys.MediaPlayPause:
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens a new device enumerator on each call and writes only the percentage text, leaving
        /// the colour unchanged.
        /// </summary>
        private void UpdateVolume()
        {
            var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var device = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
            var vol = device.AudioEndpointVolume.MasterVolumeLevelScalar;
            soundStats.Text = (vol * 100).ToString("0") + "%";
        }

        /// <summary>
        /// Pauses for ten 1 ms sleeps, pumping messages, before it reads the mute state. It writes
        /// "MUTE" in the warning colour when muted. Otherwise it clears the text, restores the
        /// normal colour, and lets UpdateVolume fill in the percentage.
        /// </summary>
        private void UpdateMute()
        {

            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1);
                Application.DoEvents();
            }
            var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var device = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);
            var mute = device.AudioEndpointVolume.Mute;
            Application.OpenForms["Home"].Invoke(new MethodInvoker(() =>
            {
                soundStats.Text = mute ? "MUTE" : "";
                soundStats.ForeColor = mute ? baseColour : ForeColor;
            }));
            if (!mute)
                UpdateVolume();
        }

        /// <summary>
        /// Returns the window to the Normal state whenever a resize begins.
        /// </summary>
        private void Home_ResizeBegin(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Disposes the designer container if there is one, then lets the base form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Name "Home" is what every OpenForms["Home"] lookup depends on. The Manual start
        /// position keeps the location that PositionScreen sets, and the client size is only a
        /// placeholder until that method runs. ForeColor is the normal text colour that the warning
        /// checks fall back to.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(11F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(17, 17, 17);
            ClientSize = new Size(535, 518);
            Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ForeColor = Color.FromArgb(238, 238, 238);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(5, 6, 5, 6);
            MinimumSize = new Size(18, 19);
            Name = "Home";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Home";
            Load += Home_Load;
            ResizeBegin += Home_ResizeBegin;
            ResumeLayout(false);
        }
    }

}
