using System.Windows.Controls;

namespace softphone
{
    /// <summary>
    /// Popup de transfert vers une ligne supervisée, posée sur la fenêtre principale comme les autres popups.
    /// </summary>
    public class TransfertSupervisionPopUp : PopUpGeneric
    {
        public TransfertSupervisionPopUp()
        {
            Grid.SetColumnSpan(GridBackground, 4);
            Grid.SetRowSpan(GridBackground, 3);
        }
    }
}
