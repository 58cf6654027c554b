// Stand-in for the maker's about box (Belnelia.SupplyChain.DotNet.Util), which can't be had here:
// a plain message box with the title, the version, the copyright year and any extra text.
using System;
using System.Reflection;
using System.Windows;

namespace Belnelia.SupplyChain.DotNet.Util
{
    public class AtAboutBox
    {
        private readonly Assembly assembly;

        public AtAboutBox(Assembly assembly)
        {
            this.assembly = assembly;
        }

        public void Show(string title, string year, string extra)
        {
            string text = String.Format("{0}\nVersion {1}\nCopyright © {2}\n{3}", title, this.assembly.GetName().Version, year, extra);
            MessageBox.Show(text.TrimEnd(), title);
        }
    }
}
