/*
 * Tests the Settings dialog opened from Home's gear: its view toggles, its pinned list and its
 * monitor picker. Each change is checked in the saved user settings or pin file and again on Home.
 * The monitor test runs the program in new application domains, each with its own Home. That way a
 * restart request and a later start on the saved monitor can be seen without touching the shared
 * form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ToggleButton;
using Xunit;
using static gamersDesktop.Tests.Desktop;

namespace gamersDesktop.Tests
{
    public class SettingsTests
    {
        static toggleButton Toggle(Form settings, string name)
        {
            // Find also searches nested controls. Single fails unless exactly one control has the
            // name.
            return (toggleButton)settings.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ViewTogglesAreSavedForTheNextStartAndAppliedToHome()
        {
            Label clock = Field<Label>(HomeForm, "clockLabel");
            // Puts back the single start pin that other tests may have replaced, so Home has tiles
            // to hide.
            File.WriteAllText(PinFile, "Start|" + StartPin);
            Form settings = OpenSettings();
            try
            {
                Ui(() =>
                {
                    // The click goes to each toggle's private inner button panel. The toggles then
                    // move to Off over time, hence the wait below.
                    Click(Field<Panel>(Toggle(settings, "dateToggle"), "button"));
                    Click(Field<Panel>(Toggle(settings, "pinToggle"), "button"));
                });
                WaitFor(() => Toggle(settings, "dateToggle").Position == toggleButton.OnOff.Off && Toggle(settings, "pinToggle").Position == toggleButton.OnOff.Off, "the toggles to glide off");
                Ui(() => Click(settings.Controls["closeButton"]));

                // Reload reads the settings back from storage, so these asserts pass only if the
                // dialog saved the values.
                Properties.Settings.Default.Reload();
                Assert.False(appSetting.ShowDateTime);
                Assert.False(appSetting.ShowPinned);
                Ui(() =>
                {
                    Panel[] tiles = TilePanels(HomeForm);
                    Assert.NotEmpty(tiles);
                    Assert.All(tiles, tile => Assert.False(tile.Visible));
                });
                WaitFor(() => !clock.Visible, "the clock to hide");
            }
            finally
            {
                // Turning both settings back on restores the view for later tests, even after a
                // failed assert.
                appSetting.ShowDateTime = true;
                appSetting.ShowPinned = true;
            }
            WaitFor(() => clock.Visible, "the clock to show");
        }

        [Fact]
        public void PinnedTabReordersAndDeletesAndHomeFollows()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Root, "pinned")).FullName;
            string[] names = { "Game", "My Game", "Tool" };
            string[] lines = names.Select(name => name + "|" + Path.Combine(folder, name + ".txt")).ToArray();
            foreach (string name in names)
                File.WriteAllText(Path.Combine(folder, name + ".txt"), "");
            // Reading HomeForm first makes Desktop start the program now. Starting writes its own
            // pin file and would overwrite the lines written next.
            Assert.NotNull(HomeForm);
            File.WriteAllText(PinFile, string.Join(Environment.NewLine, lines));
            Form settings = OpenSettings();
            ListView list = (ListView)settings.Controls.Find("ContentPinned", true).Single();
            Assert.Equal(names, Ui(() => list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));

            // The list starts as Game, My Game, Tool. Moving My Game down gives Game, Tool, My
            // Game, and moving Tool up then gives Tool, Game, My Game.
            MoveWithCtrl(list, "My Game", Keys.Down);
            Assert.Equal(new[] { lines[0], lines[2], lines[1] }, File.ReadAllLines(PinFile));
            MoveWithCtrl(list, "Tool", Keys.Up);
            Assert.Equal(new[] { lines[2], lines[0], lines[1] }, File.ReadAllLines(PinFile));
            Assert.Equal(File.ReadAllLines(PinFile), Ui(() => Tiles(HomeForm)));

            Ui(() =>
            {
                foreach (ListViewItem item in list.Items)
                    item.Selected = item.Text == "Game";
                // Releasing Delete with Game selected should leave Tool, My Game in the list, the
                // file and Home's tiles.
                Raise(list, "OnKeyUp", new KeyEventArgs(Keys.Delete));
            });
            Assert.Equal(new[] { lines[2], lines[1] }, File.ReadAllLines(PinFile));
            Assert.Equal(new[] { "Tool", "My Game" }, Ui(() => list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray()));
            Assert.Equal(File.ReadAllLines(PinFile), Ui(() => Tiles(HomeForm)));
            Ui(() => settings.Close());
        }

        static void MoveWithCtrl(ListView list, string name, Keys key)
        {
            Ui(() =>
            {
                foreach (ListViewItem item in list.Items)
                    item.Selected = item.Text == name;
                // Ctrl is pressed as a key of its own first and released after the arrow, so the
                // arrow arrives while Ctrl is held.
                Raise(list, "OnKeyDown", new KeyEventArgs(Keys.ControlKey | Keys.Control));
                Raise(list, "OnKeyDown", new KeyEventArgs(key | Keys.Control));
                Raise(list, "OnKeyUp", new KeyEventArgs(Keys.ControlKey));
            });
        }

        [Fact]
        public void PickingAMonitorStoresItAndRestartsOnIt()
        {
            Rectangle first = Screen.AllScreens[0].Bounds;
            // Picking index 0 should store a monitor count of 1 and the first screen's size. The
            // Restart that follows throws in the extra domain, and its message is part of the
            // expected result.
            Assert.Equal("The method 'Restart' is not supported by this application type.|1|" + first.Size, NewDomain().PickMonitor(0));
            // A second new domain starts the program again, and Home should open with the first
            // screen's bounds.
            Assert.Equal(first, NewDomain().HomeBounds());
        }

        static ProgramRun NewDomain()
        {
            AppDomain domain = AppDomain.CreateDomain("gamersDesktop", null, AppDomain.CurrentDomain.SetupInformation);
            // Desktop.Root in the new domain reads this value, so both domains share one folder
            // and its files.
            domain.SetData("Root", Root);
            // ProgramRun derives from MarshalByRefObject, so this returns a proxy and its methods
            // run inside the new domain.
            return (ProgramRun)domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
        }

        /// <summary>
        /// The program in a domain of its own, where Application.Restart, having no entry
        /// assembly to start again, throws once the choice has been saved.
        /// </summary>
        public class ProgramRun : MarshalByRefObject
        {
            public string PickMonitor(int index)
            {
                Form settings = OpenSettings();
                ComboBox monitors = (ComboBox)settings.Controls.Find("MonitorContent", true).Single().Controls.OfType<ComboBox>().Single();
                string message = null;
                try
                {
                    // An exception thrown on the UI thread reaches this thread through Invoke.
                    // GetBaseException unwraps it to the message Restart threw.
                    Ui(() => { monitors.SelectedIndex = index; });
                }
                catch (Exception e)
                {
                    message = e.GetBaseException().Message;
                }
                // Reload shows what was saved before Restart threw, not only what is held in
                // memory.
                Properties.Settings.Default.Reload();
                return message + "|" + Properties.Settings.Default.MoniorCount + "|" + Properties.Settings.Default.MonitorSize;
            }

            public Rectangle HomeBounds()
            {
                return Ui(() => HomeForm.Bounds);
            }
        }
    }
}
