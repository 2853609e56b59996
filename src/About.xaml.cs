/*
 * A WPF about window that loads its text from a resource dictionary chosen by the thread's culture
 * and centres the startup checkbox using the measured width of its label. The checkbox mirrors the
 * state of a scheduled task named GPUSwitch, read and changed through schtasks.exe. When the
 * window loads, getStartup parses the task's verbose listing to set the box. Each click passes the
 * box's new state to setStartup. Pressing the left button drags the window, and hyperlinks open
 * through Process.Start.
 */
using System.Windows;
using Microsoft.Win32;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Navigation;
using System.Windows.Markup;
using System.Threading;
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalsaRia
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Working copy of the startup checkbox margin. Thickness is a struct, so it is changed
        /// here and then assigned back as a whole.
        /// </summary>
        Thickness sMargin;

        public About() // class initialize 
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because it reads the startup control and
            // this.Width, which exist only after the XAML has loaded.
            SetLanguageDictionary();
        }

        /// <summary>
        /// Returns the rendered width of the text in device-independent units, using the startup
        /// checkbox's own font family, style, weight, stretch and size, so the result matches what
        /// that control will draw.
        /// </summary>
        private double MeasureStringWidth(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(this.startup.FontFamily, this.startup.FontStyle, this.startup.FontWeight, this.startup.FontStretch),
                this.startup.FontSize,
                Brushes.Black);

            return formattedText.Width;
        }

        private void SetLanguageDictionary()
        {
            ResourceDictionary dict = new ResourceDictionary();
            // Matches the exact culture name from CurrentCulture, not CurrentUICulture. Any name
            // not listed, such as "en-GB" or "de-AT", falls through to the default dictionary.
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

            // Merging the dictionary makes its keys resolvable from this window's resources, and
            // the indexer below reads them directly.
            this.Resources.MergedDictionaries.Add(dict);
            sMargin = startup.Margin;
            // Centres the checkbox label. For example, a window width of 400 and a measured text
            // width of 120 give (400 - 120) / 2 - 13 = 127. The dictionary must define
            // str_startup.
            sMargin.Left = (this.Width - MeasureStringWidth(dict["str_startup"].ToString())) / 2 - 13;
            startup.Margin = sMargin;
        }

        /// <summary>
        /// Enables or disables the GPUSwitch task through a hidden schtasks process and blocks the
        /// calling UI thread until it exits.
        /// </summary>
        private void setStartup(Boolean enable)
        {
            Process p = new Process();
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.FileName = "schtasks.exe ";
            // With enable true, this builds "/change /enable /TN GPUSwitch".
            p.StartInfo.Arguments = "/change " + (enable?"/enable ":"/disable ") + "/TN GPUSwitch";
            p.Start();
            p.WaitForExit();
        }

        /// <summary>
        /// Returns the task's enabled state by finding the localized "Scheduled Task State" line in
        /// schtasks' verbose list output and checking it for that language's enabled wording. The
        /// first matching label decides the result.
        /// </summary>
        private Boolean getStartup()
        {
            using (Process p = new Process())
            {
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = "schtasks.exe ";
                p.StartInfo.Arguments = "/query /FO LIST /V /TN GPUSwitch";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                // Output is redirected, and it is read only after the process has exited.
                p.WaitForExit();

                // Peek returns -1 at the end of the stream, so the loop reads every remaining
                // line.
                while (p.StandardOutput.Peek() >= 0)
                {
                    String l = p.StandardOutput.ReadLine();
                    // for Deu users
                    if (l.Contains("Status der geplanten Aufgabe"))
                    {
                        if(l.Contains("Aktiviert"))
                            return true;
                        return false;
                    }
                    // for France users
                    if (l.Contains("Statut de la"))
                    {
                        // The partial word matches any wording that contains "Activ" on the state
                        // line.
                        if (l.Contains("Activ"))
                            return true;
                        return false;
                    }
                    // for Brazil users
                    if (l.Contains("Estado de tarefa agendada"))
                    {
                        if (l.Contains("Habilitado"))
                            return true;
                        return false;
                    }
                    // for Spanish users
                    if (l.Contains("Estado de tarea programada"))
                    {
                        if (l.Contains("Habilitada"))
                            return true;
                        return false;
                    }
                    // for Simplified Chinese users
                    if (l.Contains("计划任务状态"))
                    {
                        if (l.Contains("已启用"))
                            return true;
                        return false;
                    }
                    // for Korean users
                    if (l.Contains("예약된 작업 상태"))
                    {
                        // This branch is inverted: it looks for the disabled wording and treats
                        // any other state text as enabled.
                        if (l.Contains("사용 안 함"))
                            return false;
                        return true;
                    }
                    // for Japanese users
                    if (l.Contains("スケジュールされたタスクの状態"))
                    {
                        if (l.Contains("有効"))
                            return true;
                        return false;
                    }
                    // for Russian users
                    if (l.Contains("Состояние назначенного задания"))
                    {
                        if (l.Contains("Включено"))
                            return true;
                        return false;
                    }
                    // for Traditional Chinese users
                    if (l.Contains("排程工作狀態"))
                    {
                        if (l.Contains("啟用"))
                            return true;
                        return false;
                    }
                    // The English label is tested last, after every localized label.
                    if (l.Contains("Scheduled Task State"))
                    {
                        if (l.Contains("Enabled"))
                            return true;
                        return false;
                    }
                }
            }

            // Reached when no known label line appears, for example when the task does not exist
            // or the output is in a language not listed above.
            return false;
        }

        private void mouseDownForm(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check guards it.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void closeClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        private void startupClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, and comparing it with true sends a null (indeterminate) state
            // to the disable branch.
            if (this.startup.IsChecked == true)
                setStartup(true);
            else
                setStartup(false);
        }

        private void loadedAbout(object sender, RoutedEventArgs e)
        {
            // Syncs the checkbox with the real task state each time the window loads. This runs
            // schtasks synchronously on the UI thread.
            this.startup.IsChecked = getStartup();
        }
    }
}
