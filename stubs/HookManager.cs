// Stand-in for Gma.UserActivityMonitor's system-wide keyboard hook, which needs Windows.
// Each line of the program's standard input names a key (a Keys name such as VolumeUp or
// MediaNextTrack); KeyDown and then KeyUp are raised for it on the UI thread of the open "Home"
// form. A line that names no key is ignored.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    public static class HookManager
    {
        static KeyEventHandler keyDown, keyUp;
        static Thread reader;

        public static event KeyEventHandler KeyDown
        {
            add { keyDown += value; StartReading(); }
            remove { keyDown -= value; }
        }

        public static event KeyEventHandler KeyUp
        {
            add { keyUp += value; StartReading(); }
            remove { keyUp -= value; }
        }

        static void StartReading()
        {
            if (reader != null)
                return;
            reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    string name = line.Trim();
                    Form home = Application.OpenForms["Home"];
                    if (home == null || !Enum.IsDefined(typeof(Keys), name))
                        continue;
                    Keys key = (Keys)Enum.Parse(typeof(Keys), name);
                    home.Invoke(new MethodInvoker(() =>
                    {
                        keyDown?.Invoke(null, new KeyEventArgs(key));
                        keyUp?.Invoke(null, new KeyEventArgs(key));
                    }));
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }
    }
}
