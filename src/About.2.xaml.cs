using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Forms;

namespace ZalsaRia
{
    /// <summary>
    /// About.xaml 的互動邏輯
    /// </summary>
    public partial class About : System.Windows.Window
    {
        // 官方網站連結
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the shell's default handler for the URI, so the browser is
            // started outside this window.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        // 關閉視窗（隱藏）
        private void miniClick(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so the same About instance stays alive and the Closed
            // handler in MainWindow never clears it on this path.
            this.Visibility = Visibility.Hidden;
        }

        // 可整個對話窗拖曳
        private void mouseDownForm(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
