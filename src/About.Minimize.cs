/*
 * Hides the About window instead of closing it, so the same instance stays alive and settingClick
 * in MainWindow can show it again.
 */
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
        // 關閉視窗（隱藏）
        private void miniClick(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }
    }
}
