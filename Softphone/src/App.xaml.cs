using System.Windows;

namespace softphone
{
    public partial class App : Application
    {
        /// <summary>
        /// Reprend les anciens réglages, pose ceux d'un premier lancement, puis ouvre la fenêtre principale et sa fenêtre de connexion.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Tools.Inst.ExportRegistry();
            // Popup sizes and fonts are multiplied by the zoom, so a zoom of zero or below is
            // reset to 1.0 before any window is built.
            if (Tools.Inst.GetDoubleRegistry("zoom") <= 0)
            {
                Tools.Inst.SetRegistry("zoom", 1.0);
            }
            new MainWindow().LoginWindow = new LoginWindow();
        }
    }
}
