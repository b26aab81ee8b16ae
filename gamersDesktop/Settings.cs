/*
 * Builds a borderless dark settings window with two tabs: a Views page of on/off toggles plus a
 * monitor picker, and a Pinned page that lists the pin-list file as name and location rows. The
 * constructor sizes and places the form, then builds the Save button, the bordered container and
 * both tab pages, and UpdateSelected switches which page the container shows. Reordering
 * (Ctrl+Up/Down) or deleting rows writes the file back, and then buildUI disposes the pinned icon
 * panels on the open form named Home and rebuilds them from the file. Save copies the toggle
 * states into appSetting and closes the window. Choosing a monitor stores it in the application
 * settings and restarts the application.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ToggleButton;
using System.Diagnostics;

namespace gamersDesktop
{
    public class Settings : Form
    {
        private string[] tabs = { "Views", "Pinned" };
        /// <summary>
        /// Pin list under the roaming AppData folder, with one "name|path" line per pinned entry;
        /// getPinned, the Delete handler, buildUI and UpdatePinned all read this file.
        /// </summary>
        private string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "gamersDesktop", "pinList.lst");
        /// <summary>
        /// X position for the next tab button. It starts at 5 and grows by each tab's width less
        /// one, so neighbouring tabs share a one-pixel border.
        /// </summary>
        private int left = 5;
        private ToolTip ttp = new ToolTip();
        private Button closeBtn;
        private Panel container;
        private Panel contentViews;
        private ListView lstBox;
        /// <summary>
        /// True while the Control key is held in the pinned list; KeyDown sets it and KeyUp clears
        /// it, and only then do Up and Down move rows.
        /// </summary>
        private bool ctrlDown = false;
        private System.ComponentModel.IContainer components = null;

        public Settings()
        {
            InitializeComponent();

            // Size must be set before RightMostScreen and the build methods, because they all read
            // Width and Height; this replaces the ClientSize set in InitializeComponent.
            Size = new Size(400, 400);
            Resize += Settings_Resize;

            RightMostScreen();
            
            // buildTabView has to run before buildPinned and buildViews, because both add their
            // pages to container. buildPinned runs first, so the Pinned tab takes the leftmost
            // slot.
            buildClose();
            buildTabView();
            buildPinned();
            buildViews();
        }

        private void buildClose()
        {
            closeBtn = new Button();
            closeBtn.Name = "closeButton";
            closeBtn.Text = "Save";
            closeBtn.Size = new Size(75, 30);
            // Places the button 5 pixels in from the bottom-right corner; for a 400 by 400 form
            // that is (320, 365), just below the container, which ends at y 359.
            closeBtn.Location = new Point(Width - closeBtn.Width - 5, Height - closeBtn.Height - 5);
            closeBtn.BackColor = Color.FromArgb(255, 50, 50, 50);
            closeBtn.FlatStyle = FlatStyle.Flat;
            closeBtn.FlatAppearance.BorderSize = 1;
            closeBtn.FlatAppearance.BorderColor = Color.FromArgb(255, 75, 75, 75);
            closeBtn.TabStop = false;

            // Save applies the toggles and closes the form, so this button doubles as the close
            // button.
            closeBtn.MouseClick += new MouseEventHandler((sender, e) =>
            {
                Save();
            });

            Controls.Add(closeBtn);
        }

        private void buildTabView()
        {
            container = new Panel();
            container.Name = "containerPanel";
            // With a 400 by 400 form the container is 390 by 325 at (5, 34). The tab buttons span
            // y 5 to 34, so they overlap its top edge by one pixel.
            container.Size = new Size(Width - 10, Height - 75);
            container.Location = new Point(5, 34);
            

            container.Paint += new PaintEventHandler((sender, e) =>
            {
                // Draws a one-pixel grey border one pixel inside the clip rectangle's right and
                // bottom edges.
                using (Pen pen = new Pen(Color.FromArgb(255, 100, 100, 100)))
                    e.Graphics.DrawRectangle(pen, e.ClipRectangle.Left, e.ClipRectangle.Top, e.ClipRectangle.Width - 1, e.ClipRectangle.Height - 1);
                base.OnPaint(e);
            });
           
            Controls.Add(container);
        }

        private void buildViews()
        {
            Button tbV = new Button();
            tbV.Name = "tabViews";
            tbV.Text = "Views";
            // AutoSize is turned on only long enough to read a width. That width is then kept with
            // a fixed height of 30, so the tab fits its text and lines up with the Pinned tab.
            tbV.AutoSize = true;
            Size strSize = new Size(tbV.Width, tbV.Height);
            tbV.AutoSize = false;
            tbV.Size = new Size(strSize.Width, 30);
            tbV.Location = new Point(left, 5);
            tbV.BackColor = Color.FromArgb(255, 50, 50, 50);
            tbV.ForeColor = Color.FromArgb(255, 238, 238, 238);
            tbV.FlatStyle = FlatStyle.Flat;
            tbV.FlatAppearance.BorderSize = 1;
            tbV.FlatAppearance.BorderColor = Color.FromArgb(255, 75, 75, 75);
            tbV.TabStop = false;

            tbV.MouseClick += new MouseEventHandler((sender, e) =>
            {
                // Clicking the tab shows the Views page and hides the pinned list.
                UpdateSelected(tbV);
            });

            Controls.Add(tbV);
            left += tbV.Width - 1;

            contentViews = new Panel();
            contentViews.Name = "ContentViews";
            // The page sits 1 pixel inside the container on every side, so the painted border
            // stays visible.
            contentViews.Size = new Size(container.Width - 2, container.Height - 2);
            contentViews.Location = new Point(1, 1);
            // Starts hidden, so the pinned list is the page shown when the form opens.
            contentViews.Visible = false;

            container.Controls.Add(contentViews);

            buildViewContent();
        }

        private void buildViewContent()
        {
            // Each setting is a 30-pixel-high row panel with its label at (5, 5) and a 200-wide
            // toggle aligned to the row's right edge. Each row's Y is the previous row's Y plus
            // its height, giving 0, 30, 60, and so on.
            Panel pnlPinContent = new Panel();
            pnlPinContent.Size = new Size(contentViews.Width, 30);
            pnlPinContent.Location = new Point(0, 0);
            pnlPinContent.Name = "pinContent";
            contentViews.Controls.Add(pnlPinContent);

            Label lblPinDisplay = new Label();
            lblPinDisplay.Name = "showUI";
            lblPinDisplay.Text = "Display Pinned Icons:";
            lblPinDisplay.AutoSize = true;

            lblPinDisplay.Location = new Point(5, 5);
            pnlPinContent.Controls.Add(lblPinDisplay);

            toggleButton tbPin = new toggleButton();
            tbPin.Name = "pinToggle";
            tbPin.Size = new Size(200, pnlPinContent.Height - 10);
            tbPin.Location = new Point(pnlPinContent.Width - tbPin.Width, lblPinDisplay.Location.Y);
            tbPin.AnimationLength = 1;
            tbPin.HighlightColor = Color.FromArgb(255, 0, 140, 200);
            tbPin.SwitchBack = Color.FromArgb(255, 50, 50, 50);
            tbPin.ButtonColour = Color.FromArgb(255, 0, 140, 200);

            // The toggle starts at the current appSetting value. Save reads it back by matching
            // the Name "pinToggle".
            if (appSetting.ShowPinned)
                tbPin.Position = toggleButton.OnOff.On;
            else
                tbPin.Position = toggleButton.OnOff.Off;

            pnlPinContent.Controls.Add(tbPin);

            Panel pnlResContent = new Panel();
            pnlResContent.Size = new Size(contentViews.Width, 30);
            pnlResContent.Location = new Point(0, pnlPinContent.Location.Y + pnlPinContent.Height);
            pnlResContent.Name = "resourceContent";
            contentViews.Controls.Add(pnlResContent);

            Label lblResDisplay = new Label();
            lblResDisplay.Name = "showRes";
            lblResDisplay.Text = "Display Resources:";
            lblResDisplay.AutoSize = true;

            lblResDisplay.Location = new Point(5, 5);
            pnlResContent.Controls.Add(lblResDisplay);

            toggleButton tbRes = new toggleButton();
            tbRes.Name = "resToggle";
            tbRes.Size = new System.Drawing.Size(200, pnlResContent.Height - 10);
            tbRes.Location = new Point(pnlResContent.Width - tbRes.Width, lblResDisplay.Location.Y);
            tbRes.AnimationLength = 1;
            tbRes.HighlightColor = Color.FromArgb(255, 0, 140, 200);
            tbRes.SwitchBack = Color.FromArgb(255, 50, 50, 50);
            tbRes.ButtonColour = Color.FromArgb(255, 0, 140, 200);

            if (appSetting.ShowResources)
                tbRes.Position = toggleButton.OnOff.On;
            else
                tbRes.Position = toggleButton.OnOff.Off;

            pnlResContent.Controls.Add(tbRes);

            Panel pnlDriveContent = new Panel();
            pnlDriveContent.Size = new Size(contentViews.Width, 30);
            pnlDriveContent.Location = new Point(0, pnlResContent.Location.Y + pnlResContent.Height);
            pnlDriveContent.Name = "driveContent";
            contentViews.Controls.Add(pnlDriveContent);

            Label lblDriveDisplay = new Label();
            lblDriveDisplay.Name = "showDrives";
            lblDriveDisplay.Text = "Display Drives:";
            lblDriveDisplay.AutoSize = true;

            lblDriveDisplay.Location = new Point(5, 5);
            pnlDriveContent.Controls.Add(lblDriveDisplay);

            toggleButton tbDrive = new toggleButton();
            tbDrive.Name = "driveToggle";
            tbDrive.Size = new Size(200, pnlDriveContent.Height - 10);
            tbDrive.Location = new Point(pnlDriveContent.Width - tbDrive.Width, lblDriveDisplay.Location.Y);
            tbDrive.AnimationLength = 1;
            tbDrive.HighlightColor = Color.Red;
            tbDrive.HighlightColor = Color.FromArgb(255, 0, 140, 200);
            tbDrive.SwitchBack = Color.FromArgb(255, 50, 50, 50);
            tbDrive.ButtonColour = Color.FromArgb(255, 0, 140, 200);

            if (appSetting.ShowDrives)
                tbDrive.Position = toggleButton.OnOff.On;
            else
                tbDrive.Position = toggleButton.OnOff.Off;

            pnlDriveContent.Controls.Add(tbDrive);

            Panel pnlMusicContent = new Panel();
            pnlMusicContent.Size = new Size(contentViews.Width, 30);
            pnlMusicContent.Location = new Point(0, pnlDriveContent.Location.Y + pnlDriveContent.Height);
            pnlMusicContent.Name = "musicContent";
            contentViews.Controls.Add(pnlMusicContent);

            Label lblMusicDisplay = new Label();
            lblMusicDisplay.Name = "showMusic";
            lblMusicDisplay.Text = "Display Music:";
            lblMusicDisplay.AutoSize = true;

            lblMusicDisplay.Location = new Point(5, 5);
            pnlMusicContent.Controls.Add(lblMusicDisplay);

            toggleButton tbMusic = new toggleButton();
            tbMusic.Name = "musicToggle";
            tbMusic.Size = new Size(200, pnlMusicContent.Height - 10);
            tbMusic.Location = new Point(pnlMusicContent.Width - tbMusic.Width, lblMusicDisplay.Location.Y);
            tbMusic.AnimationLength = 1;
            tbMusic.HighlightColor = Color.FromArgb(255, 0, 140, 200);
            tbMusic.SwitchBack = Color.FromArgb(255, 50, 50, 50);
            tbMusic.ButtonColour = Color.FromArgb(255, 0, 140, 200);

            if (appSetting.ShowMusic)
                tbMusic.Position = toggleButton.OnOff.On;
            else
                tbMusic.Position = toggleButton.OnOff.Off;

            pnlMusicContent.Controls.Add(tbMusic);

            Panel pnlDateContent = new Panel();
            pnlDateContent.Size = new Size(contentViews.Width, 30);
            pnlDateContent.Location = new Point(0, pnlMusicContent.Location.Y + pnlMusicContent.Height);
            pnlDateContent.Name = "dateContent";
            contentViews.Controls.Add(pnlDateContent);

            Label lblDateDisplay = new Label();
            lblDateDisplay.Name = "showDateTime";
            lblDateDisplay.Text = "Display Time:";
            lblDateDisplay.AutoSize = true;

            lblDateDisplay.Location = new Point(5, 5);
            pnlDateContent.Controls.Add(lblDateDisplay);

            toggleButton tbDate = new toggleButton();
            tbDate.Name = "dateToggle";
            tbDate.Size = new Size(200, pnlDateContent.Height - 10);
            tbDate.Location = new Point(pnlDateContent.Width - tbDate.Width, lblDateDisplay.Location.Y);
            tbDate.AnimationLength = 1;
            tbDate.HighlightColor = Color.FromArgb(255, 0, 140, 200);
            tbDate.SwitchBack = Color.FromArgb(255, 50, 50, 50);
            tbDate.ButtonColour = Color.FromArgb(255, 0, 140, 200);

            if (appSetting.ShowDateTime)
                tbDate.Position = toggleButton.OnOff.On;
            else
                tbDate.Position = toggleButton.OnOff.Off;

            pnlDateContent.Controls.Add(tbDate);

            Panel pnlMonitorContent = new Panel();
            pnlMonitorContent.Size = new Size(contentViews.Width, 30);
            pnlMonitorContent.Location = new Point(0, pnlDateContent.Location.Y + pnlDateContent.Height);
            pnlMonitorContent.Name = "MonitorContent";
            contentViews.Controls.Add(pnlMonitorContent);

            Label lblMonitor = new Label();
            lblMonitor.Name = "MonitorLabel";
            lblMonitor.Text = "Display on monitor:";
            lblMonitor.AutoSize = true;

            lblMonitor.Location = new Point(5, 5);
            pnlMonitorContent.Controls.Add(lblMonitor);

            // Monitor choice takes effect at once through its own handler and does not wait for
            // the Save button.
            ComboBox monitorCombo = new ComboBox();
            monitorCombo.MinimumSize = new Size(0, 0);
            monitorCombo.Location = new Point(223, lblMonitor.Location.Y);
            // Shows the stored choice in the same "(n) WxH" form as the items. For example, a
            // stored count of 2 and size 1920 by 1080 reads "(2) 1920x1080", even before anything
            // is selected.
            monitorCombo.Text = "(" + Properties.Settings.Default.MoniorCount + ") " + Properties.Settings.Default.MonitorSize.Width + "x" + Properties.Settings.Default.MonitorSize.Height;


            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                // Items are numbered from 1 in Screen.AllScreens order, so the number in brackets
                // is the array index plus one.
                monitorCombo.Items.Add("(" + (i + 1) + ") " + Screen.AllScreens[i].Bounds.Width + "x" + Screen.AllScreens[i].Bounds.Height);
            }

            monitorCombo.SelectedIndexChanged += new EventHandler((sender, e) =>
            {
                // Parses the item text back into its parts. For "(2) 1920x1080", the part after
                // ')' is " 1920x1080", Substring(1) drops the space, the part before ')' becomes
                // "2" once "(" is removed, and the size splits at 'x' into 1920 and 1080.
                string clickedItem = monitorCombo.Items[monitorCombo.SelectedIndex].ToString();
                string bounds = clickedItem.Split(')')[1];
                string size = bounds.Substring(1);

                Properties.Settings.Default.MoniorCount = int.Parse(clickedItem.Split(')')[0].Replace("(", ""));
                Properties.Settings.Default.MonitorSize = new Size(int.Parse(size.Split('x')[0]), int.Parse(size.Split('x')[1]));
                // Saving before Application.Restart puts the new values on disk before the
                // application starts again.
                Properties.Settings.Default.Save();

                Application.Restart();
            });

            pnlMonitorContent.Controls.Add(monitorCombo);

        }

        private void buildPinned()
        {
            Button tbP = new Button();
            tbP.Name = "tabPinned";
            tbP.Text = "Pinned";
            tbP.AutoSize = true;
            Size strSize = new System.Drawing.Size(tbP.Width, tbP.Height);
            tbP.AutoSize = false;
            tbP.Size = new System.Drawing.Size(strSize.Width, 30);
            tbP.Location = new System.Drawing.Point(left, 5);
            tbP.BackColor = Color.FromArgb(255, 50, 50, 50);
            tbP.ForeColor = Color.FromArgb(255, 238, 238, 238);
            tbP.FlatStyle = FlatStyle.Flat;
            tbP.FlatAppearance.BorderSize = 1;
            tbP.FlatAppearance.BorderColor = Color.FromArgb(255, 75, 75, 75);
            tbP.TabStop = false;

            tbP.MouseClick += new MouseEventHandler((sender, e) =>
            {
                UpdateSelected(tbP);
            });

            Controls.Add(tbP);
            // Keeps the Pinned tab in front, to match the pinned list being the page shown at
            // start.
            tbP.BringToFront();
            left += tbP.Width - 1;


            // The ListView's Name "ContentPinned" is the key that UpdateSelected uses to find it
            // inside container.
            lstBox = new ListView();
            lstBox.Name = "ContentPinned";
            lstBox.Size = new Size(container.Width - 2, container.Height - 2);
            lstBox.Location = new Point(1, 1);
            lstBox.View = View.Details;
            lstBox.BorderStyle = BorderStyle.FixedSingle;

            lstBox.BackColor = Color.FromArgb(255, 30, 30, 30);
            lstBox.ForeColor = Color.FromArgb(255, 238, 238, 238);

            lstBox.ColumnWidthChanging += new ColumnWidthChangingEventHandler((sender, e) =>
            {
                // prevent resizing of header
                e.NewWidth = this.lstBox.Columns[e.ColumnIndex].Width;
                e.Cancel = true;
            });

            lstBox.HeaderStyle = ColumnHeaderStyle.None;
            lstBox.FullRowSelect = true;
            lstBox.MultiSelect = true;

            lstBox.KeyDown += new KeyEventHandler((sender, e) =>
            {
                // With Control held, only the first selected row moves. It is removed and
                // reinserted one place up or down, reselected, and the new order is written
                // through UpdateFile.
                if (ctrlDown && lstBox.SelectedItems.Count > 0)
                {
                    ListViewItem selected = lstBox.SelectedItems[0];
                    int index = selected.Index;
                    int lastindex = lstBox.Items.Count - 1;

                    if (e.KeyCode == Keys.Up)
                    {
                        // The top row can't move up and the bottom row can't move down, so those
                        // keys do nothing there.
                        if (index > 0)
                        {
                            lstBox.Items.Remove(selected);
                            lstBox.Items.Insert(index - 1, selected);
                            
                            lstBox.Items[index - 1].Focused = true;
                            lstBox.Items[index - 1].Selected = true;
                            UpdateFile();
                        }
                    }
                    else if (e.KeyCode == Keys.Down)
                    {
                        
                        if (index < lastindex)
                        {
                            lstBox.Items.Remove(selected);
                            lstBox.Items.Insert(index +1, selected);

                            lstBox.Items[index+1].Selected = true;
                            UpdateFile();
                        }
                    }
                }
                    

                // Checked after the move logic, so the keystroke that presses Control does not
                // itself move anything.
                if (e.KeyCode == Keys.ControlKey)
                    ctrlDown = true;
            });

            lstBox.KeyUp += new KeyEventHandler((sender, e) =>
            {
                if (e.KeyCode == Keys.ControlKey)
                    ctrlDown = false;

                // Each selected row is removed from the file and then from the list. The file is
                // reread and rewritten for every row, so each removal starts from the current file
                // contents.
                if (e.KeyCode == Keys.Delete)
                {
                    foreach (ListViewItem item in lstBox.SelectedItems)
                    {
                        List<string> pinned = new List<string>();
                        using (StreamReader sr = new StreamReader(filePath))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                                pinned.Add(line);

                        }

                        string rm = null;
                        for (int i = 0; i < pinned.Count; i++)
                        {
                            // Matching is by the item's whole "name|path" line, and the last
                            // matching line wins. If nothing matches, rm stays null and Remove
                            // removes nothing.
                            if (pinned[i] == item.Text + "|" + item.SubItems[1].Text)
                                rm = pinned[i];
                        }

                        // List.Remove drops only the first line equal to rm, so one of any
                        // duplicate lines survives each pass.
                        pinned.Remove(rm);

                        using (StreamWriter sw = new StreamWriter(filePath))
                        {
                            // Lines are joined without a trailing newline; ReadLine still returns
                            // every line.
                            sw.Write(string.Join(Environment.NewLine, pinned));
                        }

                        lstBox.Items[item.Index].Remove();
                    }

                    // Rebuilds Home's pinned icons from the updated file.
                    UpdatePinned();
                }

            });

            ColumnHeader header = new ColumnHeader();
            header.Name = "nameHeader";
            header.Text = "Name";
            header.Width = 150;

            ColumnHeader header2 = new ColumnHeader();
            header2.Name = "locationHeader";
            header2.Text = "Location";
            // Fills the remaining width: 400 − 150 − 12 = 238 pixels for a 400-wide form.
            header2.Width = this.Width - header.Width - 12;

            lstBox.Columns.AddRange(new ColumnHeader[] { header, header2 });

            container.Controls.Add(lstBox);

            getPinned();
        }

        private void getPinned()
        {
            // Creates the folder and an empty pin file if they are missing, so the reads below and
            // the later reads in the Delete handler and buildUI find a file.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            if (!File.Exists(filePath))
            {
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    sw.Write("");
                }
            }

            using (StreamReader sr = new StreamReader(filePath))
            {
                List<string> pinned = new List<string>();
                string line;

                while ((line = sr.ReadLine()) != null)
                    pinned.Add(line);

                foreach (string pinnedItem in pinned)
                {
                    // Only lines with exactly one '|' become rows. A line with no separator, or
                    // with more than one, is skipped, and an empty file gives an empty list.
                    if (pinnedItem.Split('|').Length == 2)
                    {
                        string name = pinnedItem.Split('|')[0];
                        string location = pinnedItem.Split('|')[1];

                        lstBox.Items.Add(name).SubItems.AddRange(new string[] { location });
                    }
                }
            }
        }

        private void UpdateSelected(Button selected)
        {
            // Only buttons whose Name contains "tab" are reordered, which leaves the Save button
            // alone. The selected tab goes to the front and the others go behind it.
            foreach (Button btn in this.Controls.OfType<Button>().Where(b => (b.Name.Contains("tab"))))
            {
                if (btn.Name == selected.Name)
                    btn.BringToFront();
                else
                    btn.SendToBack();
            }

            // Maps a tab name to its page name: "tabPinned" becomes "Pinned" and then
            // "ContentPinned", matching the ListView's Name, and "tabViews" becomes
            // "ContentViews".
            switch ("Content" + selected.Name.Replace("tab", ""))
            {
                case "ContentViews":
                    container.Controls["ContentViews"].Show();
                    container.Controls["ContentPinned"].Hide();
                    break;
                
                case "ContentPinned":
                    container.Controls["ContentPinned"].Show();
                    container.Controls["ContentViews"].Hide();
                    break;

            }

            // Repaints the container so its border is redrawn after the page swap.
            this.container.Refresh();
        }

        /// <summary>
        /// Measures a button's text width with its own font and returns −1 if creating or using the
        /// Graphics throws.
        /// </summary>
        private float calculateStringWidth(Button b)
        {
            float width = 0;

            try
            {
                using (Graphics g = b.CreateGraphics())
                {
                    width = g.MeasureString(b.Text, b.Font).Width;
                }
            }
            catch
            {
                width = -1;
            }

            return width;
        }

        private void Save()
        {
            // Finds each toggle by its Name inside the Views row panels. Any position other than
            // Off counts as on.
            foreach (Panel p in contentViews.Controls.OfType<Panel>())
            {
                foreach (toggleButton tb in p.Controls.OfType<toggleButton>())
                {
                    switch (tb.Name)
                    {
                        case "pinToggle":
                            appSetting.ShowPinned = tb.Position != toggleButton.OnOff.Off;
                            // Showing or hiding pinned icons also refreshes Home's icons, so the
                            // new visibility is applied at once.
                            UpdatePinned();

                            break;

                        case "resToggle":
                            appSetting.ShowResources = tb.Position != toggleButton.OnOff.Off;
                            break;

                        case "driveToggle":
                            appSetting.ShowDrives = tb.Position != toggleButton.OnOff.Off;
                            break;

                        case "musicToggle":
                            appSetting.ShowMusic = tb.Position != toggleButton.OnOff.Off;
                            break;

                        case "dateToggle":
                            appSetting.ShowDateTime = tb.Position != toggleButton.OnOff.Off;
                            break;
                    }
                }
            }

            this.Close();
        }

        private void UpdateFile()
        {
            // When no form named Home is open, the method returns before writing, so a new order
            // is not saved to the file.
            if (Application.OpenForms["Home"] == null)
                return;

            // Same location as the filePath field; this local hides the field inside the method.
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "gamersDesktop", "pinList.lst");

            List<string> pinning = new List<string>();

            // Writes the rows in their current display order as "name|path" lines, which is the
            // order buildUI lays the icons out in.
            foreach (ListViewItem sv in lstBox.Items)
            {

                string name = sv.Text;
                string path = sv.SubItems[1].Text;

                string line = name + "|" + path;

                pinning.Add(line);
            }

            using (StreamWriter sw = new StreamWriter(filePath))
            {
                sw.Write(string.Join(Environment.NewLine, pinning));
            }
            // Rebuilds Home's icons so they follow the new order.
            buildUI(true);
            
        }

        /// <summary>
        /// Rebuilds the pinned icon panels on the open form named Home from the pin file. With
        /// rebuild false, it first adds a settings icon to this form. With rebuild true, which is
        /// what UpdateFile and UpdatePinned pass, it first disposes the existing pinned panels so
        /// none are duplicated.
        /// </summary>
        private void buildUI(bool rebuild)
        {
            if (Application.OpenForms["Home"] == null)
                return;

            Form home = Application.OpenForms["Home"];

            if (!rebuild)
            {
                Panel settings = new Panel();
                settings.Name = "settings";
                settings.BackgroundImage = Properties.Resources.settings;
                settings.BackgroundImageLayout = ImageLayout.Center;
                settings.Size = new System.Drawing.Size(24, 24);
                // Places the 24 by 24 icon at the top-right corner of this form, at x 376 for a
                // 400-wide form.
                settings.Location = new Point(this.Width - settings.Width, 0);
                settings.MouseClick += new MouseEventHandler((sender, e) =>
                {
                    Settings setForm = new Settings();
                    setForm.StartPosition = FormStartPosition.Manual;
                    setForm.Show();
                    // The location is set after Show so the new form can be centred on this one
                    // using its real Width and Height.
                    setForm.Location = new Point(this.Location.X + (this.Width / 2 - setForm.Width / 2), this.Location.Y + (this.Height / 2 - setForm.Height / 2));
                });

                this.Controls.Add(settings);
            }
            else
            {
                // Matches Home's direct child panels by the Name "PinnedPanel", which the loop
                // below gives to every panel it creates. ToArray copies the matches because
                // disposing removes them from Controls.
                var pinnedPanels = home.Controls.OfType<Panel>().Where(p => p.Name == "PinnedPanel").ToArray();

                foreach (Panel p in pinnedPanels)
                    p.Dispose();
            }

                List<string> pinnedLines = new List<string>();
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                        pinnedLines.Add(line);

                }

                // Icons start 10 pixels in from Home's top-left corner.
                int startY = 10;
                int startX = 10;

                foreach (string pinnedLine in pinnedLines)
                {

                    // Takes the location after '|' as the path passed to Win32.GetShortCutTarget.
                    string path = pinnedLine.Split('|')[1];
                    string[] retInfo = Win32.GetShortCutTarget(path);


                    // Element 0 of the returned array becomes the launch target and element 1
                    // becomes the icon source.
                    path = retInfo[0];
                    string iconPath = retInfo[1];


                    Panel pinnedPanel = new Panel();
                    pinnedPanel.Size = new System.Drawing.Size(50, 50);
                    pinnedPanel.Location = new Point(startX, startY);
                    pinnedPanel.BackColor = Color.Transparent;
                    pinnedPanel.BackgroundImage = Properties.Resources.curveBox;
                    pinnedPanel.BackgroundImageLayout = ImageLayout.Stretch;
                    pinnedPanel.MouseClick += new MouseEventHandler((sender, e) =>
                    {
                        // Path is declared inside the loop, so each click handler launches its own
                        // entry's target.
                        Process.Start(path);
                    });
                    pinnedPanel.Cursor = Cursors.Hand;
                    pinnedPanel.Name = "PinnedPanel";

                    home.Controls.Add(pinnedPanel);

                    // An icon path ending in ".ico" is loaded through Icon.ExtractAssociatedIcon.
                    // Anything else goes to Win32.GetBigImage at 32 by 32, using the launch path
                    // when the icon path is null.
                    PictureBox pinIcon = new PictureBox
                    {
                        Size = new System.Drawing.Size(50, 50),
                        Location = new Point(0, 0),

                        BackgroundImage = (Path.GetExtension(iconPath) == ".ico") ? Icon.ExtractAssociatedIcon(iconPath).ToBitmap() : Win32.GetBigImage(iconPath ?? path, new System.Drawing.Size(32, 32)),
                        BackgroundImageLayout = ImageLayout.Center

                    };

                    pinIcon.MouseClick += new MouseEventHandler((sender, e) =>
                    {
                        Process.Start(path);
                    });
                    // The whole file line is stored as the icon's Name. UpdatePinned uses it as
                    // the key to match panels against the file.
                    pinIcon.Name = pinnedLine;

                    pinnedPanel.Controls.Add(pinIcon);
                    // Icons fill a column from top to bottom in steps of 60 pixels (50 high plus a
                    // 10 gap) and then start a new column 60 pixels to the right. The test uses
                    // the height of Home, less 100 pixels, as Home does.
                    if (startY + pinnedPanel.Height * 2 >= home.Height - 100)
                    {
                        startY = 10;
                        startX += pinnedPanel.Width + 10;
                    }
                    else
                    {
                        startY += pinnedPanel.Height + 10;
                    }

                // Each new panel follows the current ShowPinned setting, so a rebuild keeps icons
                // hidden when pinned display is off.
                pinnedPanel.Visible = appSetting.ShowPinned;
                }
            
        }

        /// <summary>
        /// Reads the pin file without duplicate lines. Home panels whose icon Name is no longer in
        /// the file are disposed, and the rest get the current ShowPinned visibility. It then calls
        /// buildUI(true), which rebuilds every pinned panel from the file.
        /// </summary>
        private void UpdatePinned()
        {
            if (Application.OpenForms["Home"] == null)
                return;

            Form home = Application.OpenForms["Home"];

            List<string> pinning = new List<string>();


            using (StreamReader sr = new StreamReader(filePath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!(pinning.Contains(line)))
                        pinning.Add(line);
                }
            }

            // The matches are copied with ToArray, because the loop body disposes panels and
            // Dispose removes them from home.Controls.
            var pinnedPanels = home.Controls.OfType<Panel>().Where(p => p.Name == "PinnedPanel").ToArray();

            foreach (Panel p in pinnedPanels)
            {
                // Controls[0] is the PictureBox that buildUI adds to each panel, so its Name is
                // the panel's file line.
                if (!pinning.Contains(p.Controls[0].Name))
                {
                    p.Dispose();
                }
                else
                {
                    p.Visible = appSetting.ShowPinned;
                }
            }

            buildUI(true);
        }

        private void RightMostScreen()
        {
            // Initialize w/primary
            Screen rightmost = Screen.AllScreens[0];
            foreach (Screen screen in Screen.AllScreens)
            {
                // Only a strictly larger right edge replaces the current choice, so on a tie the
                // earlier screen in AllScreens wins.
                if (screen.Bounds.Right > rightmost.Bounds.Right)
                    rightmost = screen;
            }

            // The form is centred on the rightmost screen.
            Location = new System.Drawing.Point(rightmost.Bounds.Left + (rightmost.Bounds.Width / 2) - (Width / 2), rightmost.Bounds.Top + (rightmost.Bounds.Height / 2) - (Height / 2));
        }

        private void Settings_Resize(object sender, EventArgs e)
        {
            // Any resize sets the window state back to Normal, so a minimise or maximise is
            // undone.
            this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Sets the dark colours, the font and the borderless style. The ClientSize set here is
        /// replaced when the constructor sets Size to 400 by 400.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(30, 30, 30);
            this.ClientSize = new System.Drawing.Size(389, 331);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.ForeColor = Color.FromArgb(238, 238, 238);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(4, 4, 4, 4);
            this.Name = "Settings";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Gaming Desktop - Settings";

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Points to the same pin-list file as filePath. The locals named path in buildUI are
        /// separate variables that hide this field there.
        /// </summary>
        private static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "gamersDesktop", "pinList.lst");
    }

    }
