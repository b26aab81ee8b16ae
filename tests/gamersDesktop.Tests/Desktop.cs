using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gamersDesktop.Tests
{
    /// <summary>
    /// Starts the program once for all tests, as Program.Main does, on a UI thread of its own,
    /// with the home folders in a temporary one and the stand-ins' files beside them.
    /// </summary>
    static class Desktop
    {
        // A domain that a test starts for a run of its own shares the first domain's folder.
        public static readonly string Root = AppDomain.CurrentDomain.GetData("Root") as string ??
            Path.Combine(Path.GetTempPath(), "gamersDesktop.Tests." + Guid.NewGuid().ToString("N"));
        public static readonly string PinFile = Path.Combine(Root, ".config", "gamersDesktop", "pinList.lst");
        public static readonly string VolumeFile = Path.Combine(Root, "volume.txt");
        public static readonly string PlaylistFile = Path.Combine(Root, "playlist.txt");
        public static readonly string StartPin = Path.Combine(Root, "Start.txt");
        static string[] startTiles;

        /// <summary>The tiles that Home showed once it had loaded.</summary>
        public static string[] StartTiles
        {
            get { return HomeForm == null ? null : startTiles; }
        }
        static readonly KeyLines keys = new KeyLines();
        static readonly Lazy<Home> home = new Lazy<Home>(Start);

        public static Home HomeForm
        {
            get { return home.Value; }
        }

        // Nothing that runs on the UI thread may wait for this, so it is no type initializer.
        static Home Start()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, ".local", "share"));
            Environment.SetEnvironmentVariable("GAMERSDESKTOP_VOLUME_FILE", VolumeFile);
            Environment.SetEnvironmentVariable("GAMERSDESKTOP_PLAYLIST_FILE", PlaylistFile);
            File.WriteAllText(VolumeFile, "0.35\nFalse");
            File.WriteAllText(PlaylistFile, "First Song|The Band|The Album|200\nSecond Song|Other Band|Other Album|300");
            Directory.CreateDirectory(Path.GetDirectoryName(PinFile));
            File.WriteAllText(StartPin, "");
            File.WriteAllText(PinFile, "Start|" + StartPin);
            Console.SetIn(keys);

            Thread ui = new Thread(() => typeof(Home).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Home form = null;
            for (int i = 0; i < 3000 && ((form = (Home)Application.OpenForms["Home"]) == null || !form.IsHandleCreated); i++)
                Thread.Sleep(10);
            // Load ends by showing the volume, and only then are the tiles and panels complete.
            for (int i = 0; i < 3000 && Field<Label>(form, "soundStats")?.Text != "35%"; i++)
                Thread.Sleep(10);
            startTiles = (string[])form.Invoke(new Func<string[]>(() => Tiles(form)));
            return form;
        }

        /// <summary>Runs f on Home's UI thread.</summary>
        public static T Ui<T>(Func<T> f)
        {
            return (T)HomeForm.Invoke(f);
        }

        public static void Ui(Action a)
        {
            HomeForm.Invoke(a);
        }

        /// <summary>Waits, up to 20 s, until the condition holds on the UI thread.</summary>
        public static void WaitFor(Func<bool> condition, string what = "condition")
        {
            for (int i = 0; i < 200; i++)
            {
                if (Ui(condition))
                    return;
                Thread.Sleep(100);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        /// <summary>The pinned tiles on the form.</summary>
        public static Panel[] TilePanels(Form form)
        {
            return form.Controls.OfType<Panel>().Where(p => p.Name == "PinnedPanel").ToArray();
        }

        /// <summary>The "name|path" lines of the pinned tiles on the form, top to bottom.</summary>
        public static string[] Tiles(Form form)
        {
            return TilePanels(form).OrderBy(p => p.Left).ThenBy(p => p.Top).Select(p => p.Controls[0].Name).ToArray();
        }

        /// <summary>A private field of the program's, as the code under test holds it.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Turns a view setting off until Home hides the view, then on until it shows it.</summary>
        public static void HiddenWhileOff(Action<bool> setting, Func<bool> visible, string view)
        {
            setting(false);
            try
            {
                WaitFor(() => !visible(), view + " to hide");
            }
            finally
            {
                setting(true);
            }
            WaitFor(visible, view + " to show");
        }

        /// <summary>A line on the program's standard input, as the keyboard stand-in reads it.</summary>
        public static void Key(string line)
        {
            keys.Lines.Add(line);
        }

        /// <summary>Calls a control's protected On... method, as the toolkit does for user input.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        public static void Click(Control control)
        {
            Raise(control, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        public static Form OpenSettings()
        {
            Ui(() => Click(HomeForm.Controls["settings"]));
            WaitFor(() => Application.OpenForms["Settings"] != null, "the Settings dialog");
            return Application.OpenForms["Settings"];
        }

        class KeyLines : TextReader
        {
            public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

            public override string ReadLine()
            {
                return Lines.Take();
            }
        }
    }
}
