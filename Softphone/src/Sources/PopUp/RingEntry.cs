using log4net;
using jalnorel;
using UIElementEdit = softphone.UIElementEdit;
using static jalnorel.WindowsApi;
using Softphone.Sources.UI.Elements;
using softphone;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Grid = System.Windows.Controls.Grid;
using Timer = System.Timers.Timer;

namespace Softphone.Sources.PopUp
{
    /** 
     * Permet de représenter un appel en attente sur une ligne.
     * Utilisé par SupWaitPopUp afin d'afficher la liste des appels.
     */
    public class RingEntry
    {
        private readonly WindowMessage Message = new WindowMessage(LogManager.GetLogger(typeof(RingEntry)));

        private Grid _gridContent;

        /** element de la grille permettant d'afficher la duree de la conversation **/
        private TextBlock textTimer;


        /** element de la grille permettant d'afficher le nom de la personne en attente **/
        private TextBlock textName;

        /** element de la grille permettant d'afficher le numero de la personne en attente **/
        private TextBlock textNumber;

        /** bloc affichant les boutons de la ligne **/
        private GroupButtonImage gp_btn_one;

        /** message **/
        private CallInfo msg;

        /** line id **/
        private string lineId;

        /** widget **/
        private SupWaitPopUp swpu;

        /** timer **/
        private Timer timer;

        /** durée **/
        private long duration;

        public Grid GridContent { get => _gridContent; set => _gridContent = value; }

        /**
         * Enregistre le message ainsi que les widget quelle devra afficher
         * @param _msg le message
         * @param _lineid l'identifiant de la ligne
         * @param _swpu la widget dans laquelle RingEntry est affichée
         */
        public RingEntry(CallInfo _msg, string _lineid, SupWaitPopUp _swpu)
        {
            msg = _msg;
            lineId = _lineid;
            swpu = _swpu;

            // The four star columns share the width in the ratio 0.25 : 0.75 : 1 : 0.25. Out of
            // 2.25 that gives about 11% for the timer, 33% for the name, 44% for the number and
            // 11% for the button.
            _gridContent = new Grid
            { Background = UIElementEdit.ColorEdit.White };


            _gridContent.ColumnDefinitions.Add(new ColumnDefinition());
            _gridContent.ColumnDefinitions.Last().Width = new GridLength(0.25, GridUnitType.Star);

            _gridContent.ColumnDefinitions.Add(new ColumnDefinition());
            _gridContent.ColumnDefinitions.Last().Width = new GridLength(0.75, GridUnitType.Star);

            _gridContent.ColumnDefinitions.Add(new ColumnDefinition());
            _gridContent.ColumnDefinitions.Last().Width = new GridLength(1, GridUnitType.Star);

            _gridContent.ColumnDefinitions.Add(new ColumnDefinition());
            _gridContent.ColumnDefinitions.Last().Width = new GridLength(0.25, GridUnitType.Star);


            // The first row takes the remaining height. The second row is the separator, with a
            // fixed pixel height that Resize does not scale by zoom.
            _gridContent.RowDefinitions.Add(new RowDefinition());
            _gridContent.RowDefinitions.Add(new RowDefinition());
            _gridContent.RowDefinitions.Last().Height = new GridLength(Tools.Inst.GetDoubleDB("call_history_panel_call_separator_height"),
                                                                      GridUnitType.Pixel);

            // Bloc séparateur
            Grid back = new Grid
            {
                Background = UIElementEdit.ColorEdit.DarkerGray
            };
            // The separator sits in the fixed second row and stretches across every column.
            Grid.SetColumnSpan(back, 5);
            Grid.SetRow(back, 1);
            _gridContent.Children.Add(back);

            // Duree de la conversation
            textTimer = new TextBlock
            {
                Text = Tools.Inst.GetTimeFormat(msg.duration),
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Medium
            };
            Grid.SetColumn(textTimer, 0);
            _gridContent.Children.Add(textTimer);

            /** Duree en seconde **/
            duration = msg.duration;

            /** afficher la durée **/
            timer = new Timer(1000);
            // Removing the handler before adding it keeps a single subscription. On a new timer
            // the removal does nothing.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Elapsed must go
            // through the dispatcher to reach textTimer.
            timer.Start();


            // Nom de la personne en attente
            var contact = Tools.SearchInDirectory(msg.otherInfoNumber);

            // The directory name overrides the name from the call only when the directory has one.
            // This writes into msg, the same object later handed to Retrieve as the button tag.
            if (contact.ContainsKey("name"))
            {
                msg.otherInfoName = contact["name"];
            }

            // "Inconnu" is shown when the name is blank, or when it is only the number written
            // another way, so both normalise to the same E.164 form.
            textName = new TextBlock
            {
                Text = !string.IsNullOrWhiteSpace(msg.otherInfoName) && Tools.Inst.FormatNumberToE164(msg.otherInfoName) != Tools.Inst.FormatNumberToE164(msg.otherInfoNumber)
                    ? msg.otherInfoName
                    : "Inconnu",
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(textName, 1);
            _gridContent.Children.Add(textName);

            // Numero de la personne en attente
            textNumber = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = Tools.Inst.FormatNumberToNational(msg.otherInfoNumber)
            };
            Grid.SetColumn(textNumber, 2);
            _gridContent.Children.Add(textNumber);

            // msg is the button's tag, and Retrieve receives it back as its argument.
            List<ButtonImage> btnlst = new List<ButtonImage>() {
                new ButtonImage(
                    "play",
                    Tools.Inst.GetStringDB(Tools.table.language, "tool_tip_get"),
                    Retrieve,
                    msg,
                    30
                )
                {
                },
            };

            // Ajout des boutons
            gp_btn_one = new GroupButtonImageOne(
                btnlst
            );
            gp_btn_one.StackPanel.HorizontalAlignment = HorizontalAlignment.Center;
            gp_btn_one.StackPanel.VerticalAlignment = VerticalAlignment.Stretch;
            Grid.SetColumn(gp_btn_one.StackPanel, 3);
            _gridContent.Children.Add(gp_btn_one.StackPanel);

            // Resize must run last, because it sets font sizes on all three text blocks.
            Resize();
        }

        /// <summary>
        /// Counts seconds upward from the duration received with the call. Each tick adds one
        /// second.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            duration++;
            string timerFormated = Tools.Inst.GetTimeFormat(duration);
            // Invoke is synchronous, so the timer thread waits until the UI thread has updated the
            // text.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                textTimer.Text = timerFormated;
            }));
            // 10000 seconds is 2 h 46 min 40 s. After that the displayed time freezes.
            if (duration >= 10000)
            {
                timer.Stop();
            }
        }

        /* arrête le chronomètre de l'entrée quand la liste la quitte */
        public void Dispose()
        {
            // Disposing the timer stops further ticks. An Elapsed call already in progress can
            // still finish.
            timer.Dispose();
        }

        /* change la conversation entrante en conversation actuel */
        public async void Retrieve(object tag)
        {
            CallInfo ring;
            try
            {
                ring = (CallInfo)tag;

                // The transfer requests run off the UI thread so the window stays responsive.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    /** prend la conversation actuelle **/
                    Tools.Inst.WindowsApi.RcSSTransfer(lineId, ring.callId, Tools.Inst.WindowsApi.Mqtt.LineId);

                    // Asks for the line's calls again so the list reflects the transfer.
                    Tools.Inst.WindowsApi.Mqtt.RcGetCallInfoAsync(lineId);

                });
                // Automatic answer is turned off only once the transfer request returned without
                // an exception.
                Tools.Inst.SetRegistry("accept_auto", false);

                swpu.Hide();
            }
            catch (Exception e)
            {
                // On failure the exception is logged and the popup stays open.
                Message.Error("(RingEntry:Retrieve)", e);
            }
        }

        /** 
         * Mettre à jour la taille selon les données en db. 
         */
        public void Resize()
        {
            // Sizes scale with the zoom. For example, a height of 40 at zoom 1.5 gives 60.
            _gridContent.Height = Tools.Inst.GetDoubleDB("call_history_panel_call_height") * Tools.Inst.GetZoom();
            textTimer.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
            textNumber.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
            textName.FontSize = Tools.Inst.GetDoubleDB("call_history_panel_call_font_size") * Tools.Inst.GetZoom();
        }
    }
}
