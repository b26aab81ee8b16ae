using System.Windows.Forms;

namespace gamersDesktop
{
    /// <summary>
    /// A drive panel that keeps the path it opens when clicked.
    /// </summary>
    public class filterPanel : Panel
    {
        public string StartProcess { get; set; }
    }
}
