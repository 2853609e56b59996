/*
 * A WPF window that tells the user whether a required driver is ready and embeds the driverlink
 * hyperlink inside a localized message. The constructor loads the culture-specific strings, and
 * the caller sets hasDriver before the window loads. On Loaded, the ready or not-ready message is
 * split around the localized download word, and the hyperlink is placed where that word stood. The
 * OK and minimise buttons hide the window instead of closing it, so the same instance can be shown
 * again.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace ZalsaRia
{
    /// <summary>
    /// DriverTips.xaml 的交互逻辑
    /// </summary>
    public partial class DriverTips : Window
    {
        public Boolean isFirstTime = true;
        /// <summary>
        /// Read only in loadedTips, so it must be set before the window raises Loaded. Changing it
        /// afterwards does not rebuild the message.
        /// </summary>
        public Boolean hasDriver = true;

        private String str_notreadymsg;
        private String str_readymsg;
        private String str_notready;
        private String str_ready;
        /// <summary>
        /// Localized download word that marks where the hyperlink replaces text inside both
        /// messages.
        /// </summary>
        private String str_dl;
        public Boolean showRTY = false;

        public DriverTips() // class initialize
        {
            this.InitializeComponent();

            SetLanguageDictionary();
        }

        private void loadedTips(object sender, RoutedEventArgs e)
        {
            if (hasDriver)
            {
                title.Content = str_ready;
                // The message must contain str_dl, because IndexOf returns -1 otherwise and
                // Substring(0, -1) throws. For "A Download B", pos1 and pos2 are both 2, the head
                // is "A ", and the tail is Substring(10), which is " B". If the word appears
                // twice, the text between the first and last occurrences is dropped.
                int pos1 = str_readymsg.IndexOf(str_dl);
                int pos2 = str_readymsg.LastIndexOf(str_dl);
                TextBlock textBlock = new TextBlock();
                textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                textBlock.Inlines.Add(new Run(str_readymsg.Substring(0, pos1)));
                // The download word itself is not added; the hyperlink stands in its place,
                // followed by a single space before the tail.
                textBlock.Inlines.Add(driverlink);
                textBlock.Inlines.Add(new Run(" "));
                textBlock.Inlines.Add(new Run(str_readymsg.Substring(pos2+str_dl.Length)));
                dt_msg.Content = textBlock;
            }
            else
            {
                title.Content = str_notready;
                int pos1 = str_notreadymsg.IndexOf(str_dl);
                int pos2 = str_notreadymsg.LastIndexOf(str_dl);
                TextBlock textBlock = new TextBlock();
                textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                textBlock.Inlines.Add(new Run(str_notreadymsg.Substring(0, pos1)));
                textBlock.Inlines.Add(driverlink);
                textBlock.Inlines.Add(new Run(" "));
                textBlock.Inlines.Add(new Run(str_notreadymsg.Substring(pos2+str_dl.Length)));
                dt_msg.Content = textBlock;
            }
        }

        private void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "zh-CHT":
                case "zh-TW":
                case "zh-HK":
                    dict.Source = new Uri("StringGPUSwitcher.zh-CHT.xaml", UriKind.Relative);
                    break;
                case "zh-CHS":
                case "zh-CN":
                    dict.Source = new Uri("StringGPUSwitcher.zh-CHS.xaml", UriKind.Relative);
                    break;
                case "ru-RU":
                    dict.Source = new Uri("StringGPUSwitcher.ru-RU.xaml", UriKind.Relative);
                    break;
                case "pt-PT":
                case "pt-BR":
                    dict.Source = new Uri("StringGPUSwitcher.pt-PT.xaml", UriKind.Relative);
                    break;
                case "ko-KR":
                    dict.Source = new Uri("StringGPUSwitcher.ko-KR.xaml", UriKind.Relative);
                    break;
                case "ja-JP":
                    dict.Source = new Uri("StringGPUSwitcher.ja-JP.xaml", UriKind.Relative);
                    break;
                case "es-ES":
                    dict.Source = new Uri("StringGPUSwitcher.es-ES.xaml", UriKind.Relative);
                    break;
                case "fr-FR":
                    dict.Source = new Uri("StringGPUSwitcher.fr-FR.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    dict.Source = new Uri("StringGPUSwitcher.de-DE.xaml", UriKind.Relative);
                    break;
                case "en-US":
                default:
                    dict.Source = new Uri("StringGPUSwitcher.xaml", UriKind.Relative);
                    break;
            }

            this.Resources.MergedDictionaries.Add(dict);
            // Every key read here must exist in the merged dictionary, or ToString is called on a
            // null lookup result.
            this.str_notreadymsg = dict["str_drvrequiremsg"].ToString();
            this.str_readymsg = dict["str_readymsg"].ToString();
            this.str_notready = dict["str_drvnotready"].ToString();
            this.str_ready = dict["str_drvready"].ToString();
            this.str_dl = dict["str_download"].ToString();
        }

        private void okClick(object sender, RoutedEventArgs e)
        {
            // Sets the button to opaque green before hiding, so it keeps that colour when the
            // window is shown again.
            button.Background = new BrushConverter().ConvertFromString("#FF00A000") as SolidColorBrush;
            // Hide keeps the window alive, so the caller can call Show on the same instance later.
            Hide();
        }

        private void mouseDownForm(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Minimise hides the window instead of closing it, so the instance can be shown again.
        /// </summary>
        private void miniClick(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
