using System.Windows;

namespace BelneLia.PIMS.AO.XLPTCViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
