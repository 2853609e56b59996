/*
 * Handles the driver prompt's close button and its Closing event; closing is turned into hiding,
 * so the one shared instance stays usable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ZalsaRia
{
    /// <summary>
    /// DriverTips.xaml 的互動邏輯
    /// </summary>
    public partial class DriverTips : Window
    {
        // 按下關閉鈕
        private void closeClick(object sender, RoutedEventArgs e)
        {
            // MainWindow sets hasDriver before each Show; false means this button exits the whole
            // application.
            if (!hasDriver)
                System.Windows.Application.Current.Shutdown();
            else
                this.Close();
        }

        // 關閉時改為隱藏視窗
        private void closingWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
