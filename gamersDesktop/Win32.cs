using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace gamersDesktop
{
    public static class Win32
    {
        /// <summary>
        /// Returns { path to launch, icon path or null }. A shortcut (.lnk) is read from its own
        /// shell-link file: the target comes from its link info (or its relative path) and the
        /// icon from its icon location. Any other file launches itself.
        /// </summary>
        public static string[] GetShortCutTarget(string path)
        {
            if (!string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase))
                return new string[] { path, null };

            byte[] data = File.ReadAllBytes(path);
            int flags = BitConverter.ToInt32(data, 0x14);
            bool unicode = (flags & 0x80) != 0;
            int pos = 0x4C;

            // HasLinkTargetIDList: a size-prefixed list of shell items that is skipped.
            if ((flags & 0x01) != 0)
                pos += 2 + BitConverter.ToUInt16(data, pos);

            string target = null;
            // HasLinkInfo: the local base path and the common path suffix, both ANSI strings.
            if ((flags & 0x02) != 0)
            {
                int linkInfoSize = BitConverter.ToInt32(data, pos);
                if ((BitConverter.ToInt32(data, pos + 8) & 0x01) != 0)
                    target = ReadAnsi(data, pos + BitConverter.ToInt32(data, pos + 16)) +
                             ReadAnsi(data, pos + BitConverter.ToInt32(data, pos + 24));
                pos += linkInfoSize;
            }

            // The string data follows in a fixed order, each present only when its flag is set:
            // name, relative path, working directory, arguments, icon location.
            string relativePath = null, iconLocation = null;
            int[] stringFlags = { 0x04, 0x08, 0x10, 0x20, 0x40 };
            for (int i = 0; i < stringFlags.Length; i++)
            {
                if ((flags & stringFlags[i]) == 0)
                    continue;
                int count = BitConverter.ToUInt16(data, pos);
                int length = unicode ? count * 2 : count;
                string value = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos + 2, length);
                pos += 2 + length;
                if (stringFlags[i] == 0x08) relativePath = value;
                if (stringFlags[i] == 0x40) iconLocation = value;
            }

            if (string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(relativePath))
                target = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), relativePath));

            return new string[] { target ?? path, string.IsNullOrEmpty(iconLocation) ? null : iconLocation };
        }

        static string ReadAnsi(byte[] data, int offset)
        {
            int end = Array.IndexOf(data, (byte)0, offset);
            return Encoding.Default.GetString(data, offset, end - offset);
        }

        /// <summary>
        /// The icon the system associates with the file, drawn at the given size.
        /// </summary>
        public static Image GetBigImage(string path, Size size)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(path))
                return new Bitmap(icon.ToBitmap(), size);
        }
    }
}
