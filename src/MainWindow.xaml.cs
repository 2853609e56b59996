/*
 * Runs a tray application that polls the video controllers through WMI, decides which of two
 * graphics adapters should be active, and switches them by running devcon.exe with disable and
 * enable arguments. loadedForm reads GPUs.ini, runs one CheckVGAs and CaseCheck pass, then starts
 * a three-second timer that repeats that pair. CheckVGAs fills the VideoController records that
 * CaseCheck, the tray menu builder and okClick all read. A user's pick is staged in
 * _select_internal_temp and is only applied by okClick. Settings and transition flags persist in
 * GPUs.ini beside the executable, and closing the window only hides it.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;

namespace ZalsaRia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {

        // 讀寫GPUs.ini
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Copies the value of a key into retVal, up to size characters; when the key or the file
        /// is missing it copies the default instead, which is "" in every call here, so every
        /// "True" comparison fails and the field keeps its initial value.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        [DllImport("Kernel32.dll", EntryPoint = "OpenEvent", CharSet = CharSet.Auto)]
        private static extern IntPtr OpenEvent(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("kernel32.dll")]
        static extern bool SetEvent(IntPtr hEvent);

        // 隱藏視窗
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        //找尋視窗控制
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        // 設定視窗
        private About _About = null;

        /* 控件的各式狀態 */
        private bool _flag_RunOnce = false; // 程式只執行一次flag
        /// <summary>
        /// The staged GPU choice from a button or menu click; true means the record shown as "A"
        /// (VGA_internalDIS), false means "B" (VGA_externalDIS). It only takes effect through
        /// okClick and SaveSettingsToINI.
        /// </summary>
        private bool _select_internal_temp = false; // 目前勾選的GPU
        /// <summary>
        /// Persisted as Settings/select_internal; CaseCheck reads it to choose the target adapter
        /// when the check box is ticked.
        /// </summary>
        private bool _select_internal_always = false; // 是否勾選Always auto switching
        /// <summary>
        /// Set by a GPU click and cleared by okClick once the choice is applied. While it is set,
        /// CaseCheck skips the whole 0/22 block and some repaints, so a timer tick cannot overwrite
        /// the pending highlight.
        /// </summary>
        private bool _flag_user_click_button = false; // 使用者按下Button的flag
        /// <summary>
        /// Mirrors the INI key of the same name. It becomes false on a poll with no external
        /// adapter; when one appears again with the box unticked, the window or driver prompt pops
        /// up and the flag goes back to true. The true default means no pop-up on a run with no INI
        /// value.
        /// </summary>
        private bool _flag_fromNoneToHave = true;
        /// <summary>
        /// Mirrors the INI key of the same name. It is true while the external adapter is missing;
        /// the first poll that finds it missing again flips it and may re-enable the internal
        /// device.
        /// </summary>
        private bool _flag_fromHaveToNone = true;

        // 詢問訊息宣告
        ResourceDictionary resStr = new ResourceDictionary();
        
        #region VGA_Controller
        /// <summary>
        /// Plain record filled by CheckVGAs. status and errorCode are null when the adapter was not
        /// seen in the latest poll; the other fields keep whatever an earlier poll stored.
        /// </summary>
        public class VideoController
        {
            public string name;
            public string pnpdeviceid;
            public string status;
            public string errorCode;
            /// <summary>
            /// Set to false when WMI reports display.inf as the INF file. It stays false until a
            /// poll first sees the adapter.
            /// </summary>
            public bool driverstatus;  // OK: true;  NG: false
        }

        /// <summary>
        /// Holds the adapter whose subsystem field matches and whose vendor field is 8086.
        /// CheckVGAs refreshes it, but nothing else in this class reads it.
        /// </summary>
        VideoController VGA_internalUMA = new VideoController();
        /// <summary>
        /// Holds the adapter whose subsystem field matches and whose vendor is anything else. It is
        /// shown as "A": name1, device1 and pMenu_gpu1.
        /// </summary>
        VideoController VGA_internalDIS = new VideoController();
        /// <summary>
        /// Holds every adapter whose subsystem field does not match; with several such adapters,
        /// the last one enumerated wins. It is shown as "B": name2, device2 and pMenu_gpu2.
        /// </summary>
        VideoController VGA_externalDIS = new VideoController();

        #endregion

        #region 氣泡區塊
        /// <summary>
        /// The tray icon. Its MouseClick handler rebuilds and opens pMenu, a WPF ContextMenu that
        /// is opened by hand rather than attached to an element.
        /// </summary>
        NotifyIcon Myicon = new NotifyIcon();
        System.Windows.Controls.ContextMenu pMenu = new System.Windows.Controls.ContextMenu();
        System.Windows.Controls.MenuItem pMenu_open = new System.Windows.Controls.MenuItem();
        System.Windows.Controls.MenuItem pMenu_settings = new System.Windows.Controls.MenuItem();
        System.Windows.Controls.MenuItem pMenu_gpu1 = new System.Windows.Controls.MenuItem();
        System.Windows.Controls.MenuItem pMenu_gpu2 = new System.Windows.Controls.MenuItem();
        System.Windows.Controls.MenuItem pMenu_always = new System.Windows.Controls.MenuItem();
        System.Windows.Controls.MenuItem pMenu_exit = new System.Windows.Controls.MenuItem();
        /// <summary>
        /// A WinForms timer raises Tick on the UI thread, so CheckVGAs and CaseCheck can touch WPF
        /// controls directly without dispatching.
        /// </summary>
        System.Windows.Forms.Timer pTimer = new System.Windows.Forms.Timer();

        #endregion
        /// <summary>
        /// Created once with the class and shared by every path that shows the driver prompt;
        /// hasDriver is set before each Show to choose what the prompt's close button does.
        /// </summary>
        private static DriverTips _DriverTips = new DriverTips();
        /// <summary>
        /// True only while CheckVGAs is enumerating; NotifyIcon_Click waits on it before it reads
        /// the records.
        /// </summary>
        private bool _flag_checkVGA_running = false; // checkVGA執行ing


        // 建構式
        public MainWindow()
        {
            InitializeComponent();
            // resStr is indexed directly by the menu, About and balloon code, so its Source must
            // be set before loadedForm runs.
            SetLanguageDictionary();
        }

        // 依系統預設語系選擇語系資源檔
        private void SetLanguageDictionary()
        {

            // Chooses the string file from the thread's formatting culture name. For example
            // "zh-HK" loads the zh-CHT file, "pt-BR" loads the pt-PT file, and any name not
            // listed, such as "en-GB", falls through to the default file.
            switch (System.Threading.Thread.CurrentThread.CurrentCulture.ToString())
            {
                case "zh-CHT":
                case "zh-TW":
                case "zh-HK":
                    resStr.Source = new Uri("StringGPUSwitcher.zh-CHT.xaml", UriKind.Relative);
                    break;
                case "zh-CHS":
                case "zh-CN":
                    resStr.Source = new Uri("StringGPUSwitcher.zh-CHS.xaml", UriKind.Relative);
                    break;
                case "ru-RU":
                    resStr.Source = new Uri("StringGPUSwitcher.ru-RU.xaml", UriKind.Relative);
                    break;
                case "pt-PT":
                case "pt-BR":
                    resStr.Source = new Uri("StringGPUSwitcher.pt-PT.xaml", UriKind.Relative);
                    break;
                case "ko-KR":
                    resStr.Source = new Uri("StringGPUSwitcher.ko-KR.xaml", UriKind.Relative);
                    break;
                case "ja-JP":
                    resStr.Source = new Uri("StringGPUSwitcher.ja-JP.xaml", UriKind.Relative);
                    break;
                case "es-ES":
                    resStr.Source = new Uri("StringGPUSwitcher.es-ES.xaml", UriKind.Relative);
                    break;
                case "fr-FR":
                    resStr.Source = new Uri("StringGPUSwitcher.fr-FR.xaml", UriKind.Relative);
                    break;
                case "de-DE":
                    resStr.Source = new Uri("StringGPUSwitcher.de-DE.xaml", UriKind.Relative);
                    break;
                case "en-US":
                default:
                    resStr.Source = new Uri("StringGPUSwitcher.xaml", UriKind.Relative);
                    break;
            }
            // Merging into the window's resources also lets the XAML resolve these strings,
            // besides the direct resStr lookups.
            this.Resources.MergedDictionaries.Add(resStr);
        }

        // 對話窗已讀取
        private void loadedForm(object sender, RoutedEventArgs e)
        {

            #region 註冊右鍵選單按下按鈕時的事件

            //將事件丟給控制項或是Timer
            pMenu_open.Click += new RoutedEventHandler(pMenu_open_Click);
            // Each menu item is a single reused instance that is cleared and re-added on every
            // rebuild of pMenu, so its handler is subscribed once here.
            pMenu_gpu1.Click += new RoutedEventHandler(pMenu_gpu1_Click);
            pMenu_gpu2.Click += new RoutedEventHandler(pMenu_gpu2_Click);
            pMenu_exit.Click += new RoutedEventHandler(pMenu_exit_Click);
            pMenu_always.Click += new RoutedEventHandler(pMenu_always_Click);
            pMenu_settings.Click += new RoutedEventHandler(pMenu_settings_Click);
            #endregion


            //預設顯示系統ICON
            Myicon.Icon = new System.Drawing.Icon(System.Windows.Forms.Application.StartupPath + "\\GPUSwitcher.ico");
            //將ICON是否顯示設為True
            Myicon.Visible = true;
            //氣泡ICON的下滑按鈕事件處理
            Myicon.MouseClick += new System.Windows.Forms.MouseEventHandler(NotifyIcon_Click);


            /* 判斷程式關閉否 */
            Process[] ProcessName = Process.GetProcessesByName("Ixtelin GPU Switcher");
            // The running copy is included in the count, so a length above 1 means another
            // instance with the same process name already exists. The icon is disposed first so
            // this copy leaves no tray icon behind.
            if (ProcessName != null && ProcessName.Length > 1)
            {
                Myicon.Dispose();
                // Shutdown is asynchronous, so return here keeps the rest of this handler from
                // running in the second copy.
                System.Windows.Application.Current.Shutdown();
                return;
            }

            #region 是否勾選Always auto switching

            // One 255-character buffer serves every read below; each GetPrivateProfileString call
            // overwrites its contents.
            StringBuilder temp_config = new StringBuilder(255);
            GetPrivateProfileString("Settings", "always_select", "", temp_config, 255, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            // Only the exact text "True" ticks the box; that is what SaveSettingsToINI writes
            // through bool?.ToString(). Any other value leaves the XAML default.
            if (temp_config.ToString() == "True")
            {
                checkBox.IsChecked = true;
            }


            // Restores the persisted target used when the box is ticked; only "True" selects the
            // internal adapter.
            GetPrivateProfileString("Settings", "select_internal", "", temp_config, 255, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            if (temp_config.ToString() == "True") _select_internal_always = true;

            #endregion

            #region 是否由無顯卡轉為有顯卡
            // Three-state read: "True" or "False" sets the flag, and a missing key keeps the
            // field's initial true.
            GetPrivateProfileString("Settings", "_flag_fromNoneToHave", "", temp_config, 255, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            if (temp_config.ToString() == "True") // 上次如果沒有顯卡啟動，這次有外顯，就要彈出視窗
            {
                _flag_fromNoneToHave = true;
            }
            else if (temp_config.ToString() == "False")
            {
                _flag_fromNoneToHave = false;
            }

            GetPrivateProfileString("Settings", "_flag_fromHaveToNone", "", temp_config, 255, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            if (temp_config.ToString() == "True")
            {
                _flag_fromHaveToNone = true;
            }
            else if (temp_config.ToString() == "False")
            {
                _flag_fromHaveToNone = false;
            }
            #endregion

            // CaseCheck reads only what CheckVGAs just stored, so this pair must always run in
            // this order, here and in MyTimer_Tick.
            CheckVGAs(); // 更新顯卡狀態


            CaseCheck(); // 對應情境進行操作

            // Set only after the first CaseCheck, so every Show or Hide in CaseCheck guarded by
            // !_flag_RunOnce happens on the startup pass only. Later ticks leave the window's
            // visibility alone apart from the explicit pop-ups.
            _flag_RunOnce = true; // 第一次執行

            // 如果不是第一次執行，檢查有無外接顯卡
            GetPrivateProfileString("Settings", "everStart", "", temp_config, 255, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            // On any later start, the prompt appears only when an external adapter is present but
            // was found with display.inf. On the first start it always appears, with hasDriver
            // true.
            if (temp_config.ToString() == "True")
            {
                // status != null means the adapter was seen in the poll that just ran.
                if ((VGA_externalDIS.status != null) && !VGA_externalDIS.driverstatus) // 沒有驅動
                {
                    _DriverTips.hasDriver = false;
                    this.Hide();
                    _DriverTips.Show();
                    _DriverTips.Activate();
                }
                
            }
            else
            {
                // 第一次執行時顯示驅動提示
                _DriverTips.hasDriver = true;
                _DriverTips.Show();
                _DriverTips.Activate();

                // In WMI's ConfigManagerErrorCode, 0 means the device works and 22 means it is
                // disabled. Any other value hides the main window, and so does null, which means
                // no external adapter was seen.
                if (VGA_externalDIS.errorCode != "0" && VGA_externalDIS.errorCode != "22")
                    this.Hide();

                // everStart is written only here, so the first-start branch runs once for each
                // GPUs.ini.
                WritePrivateProfileString("Settings", "everStart", "True", System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            }

            string strProduct = null;
            // Keeps the Model of the last Win32_ComputerSystem instance; with none, strProduct
            // stays null and the label shows only the prefix.
            using (ManagementClass cimobject2 = new ManagementClass("Win32_ComputerSystem"))                   // 取得產品型號
            {
                foreach (ManagementObject mo2 in cimobject2.GetInstances())
                {
                    strProduct = string.Format("{0}", mo2["Model"]);
                }
            }


            name1.Content = "Ixtelin " + strProduct;
            name2.Content = "Ixtelin Core";
            // device2 is set by CheckVGAs each time it sees the external adapter; device1 is set
            // once here, so it keeps the name from the first poll.
            device1.Content = VGA_internalDIS.name;


            pTimer.Tick += new EventHandler(MyTimer_Tick);
            // Every 3000 ms the tick reruns the poll-and-decide cycle on the UI thread.
            pTimer.Interval = 3000; // 3 seconds
            pTimer.Start();
        }

        // 時間到
        void MyTimer_Tick(object sender, EventArgs e)
        {
            // Ticks keep firing while windows are hidden; NotifyIcon_Click stops the timer only
            // while it builds the menu.
            CheckVGAs();    // 更新顯卡狀態

            CaseCheck();    // 對應情境進行操作

        }

       
        // 確認顯卡狀態
        private void CheckVGAs()
        {
            // Everything runs on the UI thread, so this flag only matters to code that re-enters
            // the message loop, as NotifyIcon_Click does with DoEvents.
            _flag_checkVGA_running = true;

            // Clears status and errorCode so that an adapter missing from this poll reads as null.
            // name, pnpdeviceid and driverstatus are not cleared and keep their values from the
            // last poll that saw the adapter.
            VGA_internalUMA.status = VGA_internalDIS.status = VGA_externalDIS.status = null;
            VGA_internalUMA.errorCode = VGA_internalDIS.errorCode = VGA_externalDIS.errorCode = null;

            using (var cimobject = new ManagementClass("Win32_VideoController"))                   // 取得顯卡（UMA or DIS）資訊
            using (ManagementObjectCollection instances = cimobject.GetInstances())
            {
                foreach (ManagementObject mo in instances)
                {
                    // string.Format("{0}", x) turns a null WMI property into "" instead of
                    // throwing.
                    string temppnpdeviceid = string.Format("{0}", mo["pnpdeviceid"]);

                    // "SUBSYS_" is 7 characters, so IndexOf + 11 skips it and the first 4 hex
                    // digits of the subsystem field. For example, in
                    // PCI\VEN_AAAA&DEV_BBBB&SUBSYS_CCCCDDDD this reads DDDD. With no "SUBSYS",
                    // IndexOf returns -1 and the read starts at index 10.
                    if (temppnpdeviceid.Substring(temppnpdeviceid.IndexOf("SUBSYS") + 11, 4) == "1A58")    // 找尋是內顯的（10de 非intel，交由driver判斷）
                    {
                        // IndexOf("VEN") + 4 skips "VEN_" and reads the 4-digit vendor field; in
                        // the example above that is AAAA.
                        if (temppnpdeviceid.Substring(temppnpdeviceid.IndexOf("VEN") + 4, 4) == "8086")     // 找尋具INTEL
                        {
                            VGA_internalUMA.name = string.Format("{0}", mo["Name"]);
                            VGA_internalUMA.pnpdeviceid = string.Format("{0}", mo["pnpdeviceid"]);
                            VGA_internalUMA.status = string.Format("{0}", mo["Status"]);
                            VGA_internalUMA.errorCode = string.Format("{0}", mo["ConfigManagerErrorCode"]);
                        }
                        else    // 剩下的就是nVIDIA
                        {
                            VGA_internalDIS.name = string.Format("{0}", mo["Name"]);
                            VGA_internalDIS.pnpdeviceid = string.Format("{0}", mo["pnpdeviceid"]);
                            VGA_internalDIS.status = string.Format("{0}", mo["Status"]);
                            VGA_internalDIS.errorCode = string.Format("{0}", mo["ConfigManagerErrorCode"]);

                            // display.inf is the in-box generic display INF, so an adapter bound
                            // to it is treated as having no vendor driver.
                            if (string.Format("{0}", mo["InfFilename"]) == "display.inf") 
                                VGA_internalDIS.driverstatus = false;
                            else
                                VGA_internalDIS.driverstatus = true;
                        }
                    }
                    else
                    {
                        // Every adapter whose subsystem field differs lands here, whatever its
                        // vendor; with several, each overwrites the last.
                        VGA_externalDIS.name = string.Format("{0}", mo["Name"]);
                        VGA_externalDIS.pnpdeviceid = string.Format("{0}", mo["pnpdeviceid"]);
                        VGA_externalDIS.status = string.Format("{0}", mo["Status"]);
                        VGA_externalDIS.errorCode = string.Format("{0}", mo["ConfigManagerErrorCode"]);

                        if (string.Format("{0}", mo["InfFilename"]) == "display.inf") 
                            VGA_externalDIS.driverstatus = false;
                        else
                            VGA_externalDIS.driverstatus = true;

                        // Refreshes the "B" label on every poll that sees the external adapter,
                        // which also changes the menu header copied from it.
                        device2.Content = VGA_externalDIS.name;
                    }
                    // Releases each WMI object as soon as it has been read, rather than waiting
                    // for the collection to be disposed.
                    mo.Dispose();
                }
            }

            // Reached only when enumeration completes; an exception from WMI or Substring would
            // leave the flag set.
            _flag_checkVGA_running = false;
        }


        // 檢查有無顯卡，需同時考慮錯誤碼的：「不會有相同的」
        private void CaseCheck()
        {
            #region 有外加顯卡情況下
            // An external adapter was seen in this poll.
            if (VGA_externalDIS.status != null)
            {
                // 將狀態寫入
                if (_flag_fromHaveToNone)
                {
                    // INI writes happen only on a change of state, so the file is not rewritten
                    // every three seconds while nothing changes.
                    _flag_fromHaveToNone = false;
                    WritePrivateProfileString("Settings", "_flag_fromHaveToNone", "False", System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
                }

                // 從無顯卡轉為有顯卡
                if (!_flag_fromNoneToHave)
                {
                    // The pop-up on arrival happens only when the box is unticked. With it ticked,
                    // the flag stays false and this test repeats on each poll until the box is
                    // cleared.
                    if (checkBox.IsChecked == false) // 自動模式
                    {
                        // If either record lacks a vendor driver, the driver prompt opens with
                        // hasDriver false, so its close button exits the application.
                        if (!VGA_externalDIS.driverstatus || !VGA_internalDIS.driverstatus)
                        {
                            _DriverTips.hasDriver = false;
                            this.Hide();
                            _DriverTips.Show();
                            _DriverTips.Activate();
                        }
                        else
                        {
                            this.Show();
                            this.Activate();
                        }


                        // 將狀態寫入
                        _flag_fromNoneToHave = true;
                        // Marks the arrival as handled so the pop-up does not repeat on the next
                        // tick.
                        WritePrivateProfileString("Settings", "_flag_fromNoneToHave", "True", System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");

                    }
                }
               
            }
            #endregion

            #region 檢查顯卡，程式跑起來只有這種判斷方法
                // Skipped while a GPU click is pending, so the highlight the user chose survives
                // timer ticks until okClick runs.
                if (!_flag_user_click_button)
                {
                    // Both devices are enabled (0/0). With the box ticked, the target comes from
                    // _select_internal_always: devcon disables the devices and then enables only
                    // the chosen one. Each devcon call waits for exit, so the steps run in order.
                    if (VGA_internalDIS.errorCode == "0" && VGA_externalDIS.errorCode == "0")
                    {
                        if (this.checkBox.IsChecked == false) // 自動模式
                        {
                            // Show is reached only on the startup pass; ticks never show the
                            // window from here.
                            if (!_flag_RunOnce)
                            {
                                this.Show();
                            }
                        }
                        else // 非 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Hide();
                            }
                            if (_select_internal_always) // 選擇內顯
                            {
                                _Screen_selected("A");
                                _Screen_none_selected("B");
                                // Each id has the part after its last backslash removed; for
                                // example, PCI\VEN_A&DEV_B\3&X becomes PCI\VEN_A&DEV_B.
                                disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                                disableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                                enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }
                            else // 選擇外顯
                            {
                                _Screen_selected("B");
                                _Screen_none_selected("A");
                                disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                                disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                                enableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }
                        }
                        // None of the four 0/22 cases shows the alert; only the other-code cases
                        // below turn it on.
                        alertImg.Visibility = Visibility.Hidden;
                        alert.Visibility = Visibility.Hidden;
                    }
                    else if (VGA_internalDIS.errorCode == "0" && VGA_externalDIS.errorCode == "22")
                    {

                        if (this.checkBox.IsChecked == false) // 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Show();
                            }
                            _Screen_selected("A");
                            _Screen_none_selected("B");
                        }
                        else // 非 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Hide();
                            }
                            if (_select_internal_always) // 選擇內顯
                            {
                                _Screen_selected("A");
                                _Screen_none_selected("B");
                            }
                            else // 選擇外顯
                            {
                                _Screen_selected("B");
                                _Screen_none_selected("A");
                                disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                                enableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }

                        }
                        alertImg.Visibility = Visibility.Hidden;
                        alert.Visibility = Visibility.Hidden;
                    }
                    else if (VGA_internalDIS.errorCode == "22" && VGA_externalDIS.errorCode == "0")
                    {

                        if (this.checkBox.IsChecked == false) // 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Show();
                            }
                            _Screen_selected("B");
                            _Screen_none_selected("A");
                        }
                        else // 非 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Hide();
                            }
                            if (_select_internal_always) // 選擇內顯
                            {
                                _Screen_selected("A");
                                _Screen_none_selected("B");
                                disableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                                enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }
                            else // 選擇外顯
                            {
                                _Screen_selected("B");
                                _Screen_none_selected("A");
                            }

                        }
                        alertImg.Visibility = Visibility.Hidden;
                        alert.Visibility = Visibility.Hidden;
                    }
                    else if (VGA_internalDIS.errorCode == "22" && VGA_externalDIS.errorCode == "22")
                    {
                        if (this.checkBox.IsChecked == false) // 自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Show();
                            }
                        }
                        else // 非自動模式
                        {
                            if (!_flag_RunOnce)
                            {
                                this.Hide();
                            }
                            if (_select_internal_always) // 選擇內顯
                            {
                                _Screen_selected("A");
                                _Screen_none_selected("B");
                                enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }
                            else // 選擇外顯
                            {
                                _Screen_selected("B");
                                _Screen_none_selected("A");
                                enableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                            }

                        }
                        alertImg.Visibility = Visibility.Hidden;
                        alert.Visibility = Visibility.Hidden;
                    }
                }
            #endregion

            #region 沒有外加顯卡情況下
            // No external adapter this poll, so the window is hidden on every tick until one
            // appears.
            if (VGA_externalDIS.status == null)
                {
                    this.Hide();

                    // 將狀態寫入
                    if (_flag_fromNoneToHave)
                    {
                        _flag_fromNoneToHave = false;
                        // Records the loss so that the arrival branch above runs when the adapter
                        // returns.
                        WritePrivateProfileString("Settings", "_flag_fromNoneToHave", "False", System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
                    }

                // On the first poll after the external adapter disappears, the internal device is
                // re-enabled if its last code was 22.
                if (!_flag_fromHaveToNone)
                {
                    // 將狀態寫入
                    _flag_fromHaveToNone = true;
                    WritePrivateProfileString("Settings", "_flag_fromHaveToNone", "True", System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");

                    // 從有外顯轉到這裡，無外顯情況下只能操作內顯
                    if (VGA_internalDIS.errorCode == "22")
                    {
                            enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                    }
                }  
                }

                /***********************AC/DC************************************/
                if (VGA_internalDIS.status != null &&
                    VGA_internalDIS.errorCode != "0" && VGA_internalDIS.errorCode != "22" &&
                    VGA_externalDIS.errorCode == "0")
                {
                    // First of four cases in which one adapter reports a code other than 0 or 22
                    // while the other reports 0 or 22. They never overlap the 0/22 block above,
                    // since one code here is outside that pair. This one has the internal code
                    // outside and the external code at 0: A is greyed out and the alert is shown.
                    if (this.checkBox.IsChecked == true) // 自動模式
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }
                        if (_select_internal_always) // 選擇內顯
                        {
                            // With A as the saved target and A unusable, B is only shown
                            // unselected; no devcon call is made.
                            _Screen_none_selected("B");
                            _Screen_disable_selected("A");
                        }
                        else // 選擇外顯
                        {
                            if (!_flag_user_click_button)
                            {
                                _Screen_selected("B");
                                _Screen_disable_selected("A");
                            }
                        }
                    }
                    else
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }
                        if (!_flag_user_click_button)
                        {
                            _Screen_selected("B");
                            _Screen_disable_selected("A");
                        }
                    }

                    // The alert and its image stay visible until a later poll lands in one of the
                    // 0/22 cases, which hide them.
                    alertImg.Visibility = Visibility.Visible;
                    alert.Visibility = Visibility.Visible;
                }
                else if (VGA_internalDIS.status != null &&
                         VGA_internalDIS.errorCode != "0" && VGA_internalDIS.errorCode != "22" &&
                         VGA_externalDIS.errorCode == "22")
                {
                    // Internal code outside 0/22, external disabled (22). With the box ticked and
                    // B as target, B is enabled through devcon; otherwise the highlight only
                    // changes.
                    if (this.checkBox.IsChecked == true) // 自動模式
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }
                        if (!_select_internal_always) // 選擇外顯
                        {
                            _Screen_enable_selected("B");
                            _Screen_disable_selected("A");
                            // This is the only branch of this case that switches a device; it runs
                            // on every tick while these codes persist.
                            enableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                        }
                        else if (!_flag_user_click_button) // 選擇內顯
                        {
                            _Screen_enable_selected("B");
                            _Screen_disable_selected("A");
                        }
                    }
                    else
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }

                        if (!_flag_user_click_button)
                        {
                            _Screen_enable_selected("B");
                            _Screen_disable_selected("A");
                        }

                    }
                    alertImg.Visibility = Visibility.Visible;
                    alert.Visibility = Visibility.Visible;
                }
                else if (VGA_externalDIS.status != null &&
                         VGA_externalDIS.errorCode != "0" && VGA_externalDIS.errorCode != "22" &&
                         VGA_internalDIS.errorCode == "0")
                {
                    // External code outside 0/22, internal enabled (0). B is greyed out. With A as
                    // target, A is highlighted; otherwise A is shown unselected.
                    if (this.checkBox.IsChecked == true) // 自動模式
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }
                        if (_select_internal_always) // 選擇內顯
                        {
                            _Screen_selected("A");
                            _Screen_disable_selected("B");
                        }
                        else if (!_flag_user_click_button) // 選擇外顯
                        {
                            _Screen_none_selected("A");
                            _Screen_disable_selected("B");
                        }

                    }
                    else
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }

                        if (!_flag_user_click_button)
                        {
                            _Screen_none_selected("A");
                            _Screen_disable_selected("B");
                        }

                    }
                    alertImg.Visibility = Visibility.Visible;
                    alert.Visibility = Visibility.Visible;
                }
                else if (VGA_externalDIS.status != null &&
                        VGA_externalDIS.errorCode != "0" && VGA_externalDIS.errorCode != "22" &&
                        VGA_internalDIS.errorCode == "22")
                {
                    // External code outside 0/22, internal disabled (22). With the box ticked and
                    // A as target, A is enabled through devcon on each tick while the state
                    // persists.
                    if (this.checkBox.IsChecked == true) // 自動模式
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }

                        if (_select_internal_always) // 選擇內顯
                        {
                            _Screen_enable_selected("A");
                            _Screen_disable_selected("B");
                            enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                        }
                        else if (!_flag_user_click_button) // 選擇外顯
                        {
                            _Screen_none_selected("A");
                            _Screen_disable_selected("B");
                        }

                    }
                    else
                    {
                        if (!_flag_RunOnce)
                        {
                            this.Show();
                        }

                        if (!_flag_user_click_button)
                        {
                            _Screen_none_selected("A");
                            _Screen_disable_selected("B");
                        }

                    }
                    alertImg.Visibility = Visibility.Visible;
                    alert.Visibility = Visibility.Visible;
                }
            #endregion

        }


        #region 選擇GPU按鈕Function
        // 按下OK
        public void okClick(object sender, RoutedEventArgs e)
        {
            // devcon runs only when a GPU click is pending; otherwise OK just saves the settings
            // and hides the window.
            if (_flag_user_click_button) //若使用者確實有按GPU按鈕
            {
                if (_select_internal_temp)  // 選擇內顯
                {

                    // The other adapter is disabled only if its last code was 0 or 22. Then the
                    // chosen one is disabled and enabled again. For example, picking A at 0/0 runs
                    // disable B, disable A, enable A, which leaves A enabled and B disabled.
                    if (VGA_externalDIS.errorCode == "0" || VGA_externalDIS.errorCode == "22") // 外顯正常
                    {
                        disableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                    }
                    disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));

                    enableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                }
                else    // 選擇外顯
                {

                    if (VGA_internalDIS.errorCode == "0" || VGA_internalDIS.errorCode == "22") // 內顯正常
                    {
                        disableGPU(VGA_internalDIS.pnpdeviceid.Substring(0, VGA_internalDIS.pnpdeviceid.LastIndexOf("\\")));
                    }
                    disableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));

                    enableGPU(VGA_externalDIS.pnpdeviceid.Substring(0, VGA_externalDIS.pnpdeviceid.LastIndexOf("\\")));
                }
                // Clearing this lets the next CaseCheck tick resume its usual repainting.
                _flag_user_click_button = false;
                
            }
            // Saving runs even without a pick, so the check box state is stored on every OK.
            SaveSettingsToINI();
            this.Hide();
        }

        // 存檔
        private void SaveSettingsToINI()
        {

            // Section VGA controller-1 holds the "A" record and VGA controller-2 the "B" record. A
            // null status or errorCode (adapter not seen) passes a null value, which deletes that
            // key.
            WritePrivateProfileString("VGA controller-1", "name", VGA_internalDIS.name, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-1", "pnpdeviceid", VGA_internalDIS.pnpdeviceid, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-1", "status", VGA_internalDIS.status, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-1", "errorCode", VGA_internalDIS.errorCode, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");

            WritePrivateProfileString("VGA controller-2", "name", VGA_externalDIS.name, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-2", "pnpdeviceid", VGA_externalDIS.pnpdeviceid, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-2", "status", VGA_externalDIS.status, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-2", "errorCode", VGA_externalDIS.errorCode, System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            WritePrivateProfileString("VGA controller-2", "driverstatus", VGA_externalDIS.driverstatus.ToString(), System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            
            // The staged pick becomes the saved target only while the box is ticked; unticked,
            // select_internal keeps its old value.
            if (this.checkBox.IsChecked == true)
            {
                _select_internal_always = _select_internal_temp;
            }
            WritePrivateProfileString("Settings", "select_internal", _select_internal_always.ToString(), System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");
            // bool?.ToString() gives "True" or "False", or "" when IsChecked is null; loadedForm
            // ticks the box only for "True".
            WritePrivateProfileString("Settings", "always_select", checkBox.IsChecked.ToString(), System.Windows.Forms.Application.StartupPath + "\\GPUs.ini");

        }

        // 按下GPU-DIS-1按鈕
        private void gpu1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A label greyed out by _Screen_disable_selected ignores clicks. B is reset only if it
            // is enabled, because _Screen_none_selected would also re-enable a greyed-out label.
            if (name1.IsEnabled)
            {
                _Screen_selected("A");
                if (name2.IsEnabled)
                    _Screen_none_selected("B");

                // This only stages the choice; nothing switches until okClick.
                _select_internal_temp = true;
                _flag_user_click_button = true;

            }
 
        }

        // 按下GPU-DIS-2按鈕
        private void gpu2_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mirror of gpu1_MouseDown for B; A keeps its greyed-out look if it is disabled.
            if (name2.IsEnabled)
            {
                _Screen_selected("B");
                if (name1.IsEnabled)
                    _Screen_none_selected("A");

                _select_internal_temp = false;
                _flag_user_click_button = true;
            }
        }


        // 顯示選擇的顏色
        private void _Screen_selected(string _selected)
        {
            // "A" paints name1 and device1, "B" paints name2 and device2, and any other string
            // changes nothing. This paints the active look and re-enables the labels.
            if (_selected == "A") // GPU-DIS-1
            {
                // BrushConverter parses "#AARRGGBB" or a named colour; this one is opaque green. A
                // new converter is made for each call.
                name1.Background = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                name1.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                device1.Background = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                device1.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                
                name1.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
                device1.Foreground = (Brush)new BrushConverter().ConvertFromString("White");


                name1.IsEnabled = device1.IsEnabled = true;
  
            }
            else if (_selected == "B")// GPU-DIS-2
            {
                name2.Background = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                name2.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                device2.Background = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                device2.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF00A000");
                
                name2.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
                device2.Foreground = (Brush)new BrushConverter().ConvertFromString("White");



                name2.IsEnabled = device2.IsEnabled = true;
            }

        }

        // 顯示尚未選擇的顏色
        private void _Screen_none_selected(string _selected)
        {
            // Resets background and border to the unselected look but leaves the foreground, so a
            // grey foreground from _Screen_disable_selected stays until another call sets it. It
            // also re-enables the labels.
            if (_selected == "A") // GPU-DIS-1
            {

                name1.Background = (Brush)new BrushConverter().ConvertFromString("black");
                name1.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF707070");
                device1.Background = (Brush)new BrushConverter().ConvertFromString("black");
                device1.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF707070");


                name1.IsEnabled = device1.IsEnabled = true;
            }
            else if (_selected == "B")// GPU-DIS-2
            {
                name2.Background = (Brush)new BrushConverter().ConvertFromString("black");
                name2.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF707070");
                device2.Background = (Brush)new BrushConverter().ConvertFromString("black");
                device2.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FF707070");
               

                name2.IsEnabled = device2.IsEnabled = true;
            }

        }


        // 選擇GPU無效果顏色
        private void _Screen_disable_selected(string _selected)
        {
            // Greys the foreground and disables the labels but leaves background and border, so
            // the last selected or unselected colours remain visible.
            if (_selected == "A") // GPU-DIS-1
            {
                name1.IsEnabled = false;
                name1.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF555555");
                device1.IsEnabled = false;
                device1.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF555555");

            }
            else if (_selected == "B")// GPU-DIS-2
            {
                name2.IsEnabled = false;
                name2.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF555555");
                device2.IsEnabled = false;
                device2.Foreground = (Brush)new BrushConverter().ConvertFromString("#FF555555");
            }

        }

        // 選擇GPU有效果顏色
        private void _Screen_enable_selected(string _selected)
        {
            // Reverses _Screen_disable_selected without touching background or border; CaseCheck
            // pairs it with a disabled other side.
            if (_selected == "A") // GPU-DIS-1
            {
                name1.IsEnabled = true;
                name1.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
                device1.IsEnabled = true;
                device1.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
            }
            else if (_selected == "B")// GPU-DIS-2
            {
                name2.IsEnabled = true;
                name2.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
                device2.IsEnabled = true;
                device2.Foreground = (Brush)new BrushConverter().ConvertFromString("White");
            }

        }

        #endregion

        // 隱藏視窗
        private void miniClick(object sender, RoutedEventArgs e)
        {
            // Only hides the window; the tray menu's open item or a left click on the icon shows
            // it again.
            this.Visibility = Visibility.Hidden;
        }

        // 開啟設定視窗
        public void settingClick(object sender, RoutedEventArgs e)
        {
            // A Window cannot be shown again after Close, so the instance is created lazily, and
            // the Closed handler clears the reference so the next call builds a new one.
            if (_About == null)
            {
                _About = new About();
                // 關閉時清空實體
                _About.Closed += _AboutWindow_Closed;
            }
            // About's own handler hides rather than closes, so both a hidden and a minimized
            // instance are restored here.
            if (_About.WindowState == System.Windows.WindowState.Minimized || _About.Visibility == System.Windows.Visibility.Hidden)
            {
                _About.WindowState = System.Windows.WindowState.Normal;
                _About.Visibility = Visibility.Visible;
            }

            // Texts are refreshed on every open; the version is the executing assembly's version.
            _About.title.Content = resStr["str_setting"].ToString();
            _About.appInfo.Content = resStr["app_name"].ToString() + " v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _About.Show();
            _About.Activate();
        }

        private void _AboutWindow_Closed(object sender, EventArgs e)
        {
            _About = null;
        }

        // 關閉時改為隱藏視窗
        private void closingWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {            
            // Closing the main window only hides it; the application exits through
            // pMenu_exit_Click or the shutdown paths in loadedForm and DriverTips.
            e.Cancel = true;
            this.Hide();
        }

        // 驅動程式下載連結
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the link's URI to the shell, which opens it with the default handler.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        #region [氣泡圖示相關]

        /// <summary>
        /// 當使用者點選通知區的圖示時要顯示一個右鍵選單出來
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        // 當按下圖示時
        private void NotifyIcon_Click(object sender, EventArgs e)
        {

            // Pumps messages until CheckVGAs is done, then stops the timer so the records cannot
            // change while the menu is built; the timer restarts at the end of this handler.
            while (_flag_checkVGA_running) { System.Windows.Forms.Application.DoEvents(); }
            pTimer.Stop(); // 所有動作都要鎖住，不然會crash
            this.Activate();

            try
            {
                // The same MenuItem instances are re-added on each click; a WPF item can have only
                // one parent, so the old list must be cleared first.
                pMenu.Items.Clear();

                #region 0: 外顯沒安裝
                // No external adapter: the menu has only a disabled title, Settings and Exit, with
                // no GPU entries.
                if(VGA_externalDIS.status == null) // 外顯沒安裝
                {

                    pMenu_open.Header = resStr["app_name"].ToString();

                    pMenu_open.IsEnabled = false;
                    pMenu.Items.Add(pMenu_open);

                    pMenu.Items.Add(new System.Windows.Controls.Separator());

                    pMenu_settings.Header = resStr["str_setting"].ToString();
                    pMenu_settings.IsEnabled = true;
                    pMenu.Items.Add(pMenu_settings);

                    pMenu.Items.Add(new System.Windows.Controls.Separator());

                    pMenu_exit.Header = resStr["menu_exit"].ToString();
                    pMenu.Items.Add(pMenu_exit);
                } 
                #endregion
                #region 2: 顯卡沒安裝
                else if (!VGA_externalDIS.driverstatus || !VGA_internalDIS.driverstatus)
                {
                    // External adapter present but one record lacks a vendor driver: same short
                    // menu, and a left click opens the driver prompt instead of the main window.
                    if (!VGA_internalDIS.driverstatus || !VGA_externalDIS.driverstatus)
                    {
                        pMenu_open.Header = resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = false;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            // false makes the prompt's close button shut the application down.
                            _DriverTips.hasDriver = false;
                            this.Hide();
                            _DriverTips.Show();
                            _DriverTips.Activate();
                        }

                    }
                } 
                #endregion

                else  // 裡面有驅動
                {

                    // OK  
                    if (VGA_internalDIS.errorCode == "0" && VGA_externalDIS.errorCode == "0")
                    {
                        // Both enabled (0/0): the title becomes an "open" item and both GPU
                        // entries can be chosen.
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        // Adds a GPU entry only for a record that has a vendor driver, so one or
                        // both entries may be absent.
                        _ContentMenu_VGA_Item();

                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = true;
     
                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = true;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        // Keeps the menu open after toggling, so the new check state is visible.
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            this.Show();
                        }
                    }
                    // OK, NG
                    else if (VGA_internalDIS.errorCode == "0" && VGA_externalDIS.errorCode == "22")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        // 0/22: A is already the active device, so its entry is shown checked and
                        // cannot be chosen.
                        pMenu_gpu1.IsChecked = true;
                        pMenu_gpu1.IsEnabled = false;

                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = true;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            this.Show();
                        }
                    }
                    // NG, OK
                    else if (VGA_internalDIS.errorCode == "22" && VGA_externalDIS.errorCode == "0")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = true;

                        // 22/0: B is active, so its entry is checked and disabled.
                        pMenu_gpu2.IsChecked = true;
                        pMenu_gpu2.IsEnabled = false;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            this.Show();
                        }
                    }
                    // NG, NG
                    else if (VGA_internalDIS.errorCode == "22" && VGA_externalDIS.errorCode == "22")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        // 22/22: neither is active, so both entries are unchecked and selectable.
                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = true;

                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = true;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            this.Show();
                        }
                    }
                   
                    // AC/DC 0,?   : 內顯正常
                    else if (VGA_internalDIS.status != null &&
                             VGA_internalDIS.errorCode != "0" && VGA_internalDIS.errorCode != "22" &&
                             VGA_externalDIS.errorCode == "0")
                    {
                        // Internal code outside 0/22 with external enabled: both entries are
                        // disabled and B is shown as active.
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = false;

                        pMenu_gpu2.IsChecked = true;
                        pMenu_gpu2.IsEnabled = false;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            // The driver check is repeated here; left click opens either the
                            // driver prompt or the main window.
                            if(!VGA_internalDIS.driverstatus || !VGA_externalDIS.driverstatus)
                            {
                                // 左鍵時，一定要先呼叫主視窗，再進行關閉
                                if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                                {
                                    _DriverTips.hasDriver = false;
                                    this.Hide();
                                    _DriverTips.Show();
                                    _DriverTips.Activate();
                                }

                            }
                            else
                            {
                                this.Show();
                            }
                        }
                        
                    }
                    // ?,NG   : 內顯正常
                    else if (VGA_internalDIS.status != null &&
                             VGA_internalDIS.errorCode != "0" && VGA_internalDIS.errorCode != "22" &&
                             VGA_externalDIS.errorCode == "22")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        // Internal code outside 0/22 with external disabled: nothing is shown as
                        // active and neither entry can be chosen.
                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = false;

                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = false;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            if (!VGA_internalDIS.driverstatus || !VGA_externalDIS.driverstatus)
                            {
                                // 左鍵時，一定要先呼叫主視窗，再進行關閉
                                if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                                {
                                    _DriverTips.hasDriver = false;
                                    this.Hide();
                                    _DriverTips.Show();
                                    _DriverTips.Activate();
                                }

                            }
                            else
                            {
                                this.Show();
                            }
                        }

                    }
                    // AC/DC 1   : 外顯正常
                    else if (VGA_externalDIS.status != null &&
                            VGA_externalDIS.errorCode != "0" && VGA_externalDIS.errorCode != "22" &&
                            VGA_internalDIS.errorCode == "0")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        // External code outside 0/22 with internal enabled: A is shown as active
                        // and both entries are disabled.
                        pMenu_gpu1.IsChecked = true;
                        pMenu_gpu1.IsEnabled = false;

                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = false;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            if (!VGA_internalDIS.driverstatus || !VGA_externalDIS.driverstatus)
                            {
                                // 左鍵時，一定要先呼叫主視窗，再進行關閉
                                if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                                {
                                    _DriverTips.hasDriver = false;
                                    this.Hide();
                                    _DriverTips.Show();
                                    _DriverTips.Activate();
                                }

                            }
                            else
                            {
                                this.Show();
                            }
                        }

                    }
                    // AC/DC2   : 外顯正常
                    else if (VGA_externalDIS.status != null &&
                             VGA_externalDIS.errorCode != "0" && VGA_externalDIS.errorCode != "22" &&
                             VGA_internalDIS.errorCode == "22")
                    {
                        pMenu_open.Header = resStr["menu_open"].ToString() + " " + resStr["app_name"].ToString();

                        pMenu_open.IsEnabled = true;
                        pMenu.Items.Add(pMenu_open);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_settings.Header = resStr["str_setting"].ToString();
                        pMenu_settings.IsEnabled = true;
                        pMenu.Items.Add(pMenu_settings);

                        pMenu.Items.Add(new System.Windows.Controls.Separator());
                        _ContentMenu_VGA_Item();

                        // External code outside 0/22 with internal disabled: both entries are
                        // unchecked and disabled.
                        pMenu_gpu1.IsChecked = false;
                        pMenu_gpu1.IsEnabled = false;

                        pMenu_gpu2.IsChecked = false;
                        pMenu_gpu2.IsEnabled = false;

                        #region Always Auto Swithcing
                        pMenu_always.Header = resStr["menu_auto"].ToString();
                        if (checkBox.IsChecked == true)
                        {
                            pMenu_always.IsChecked = true;
                        }
                        else
                        {
                            pMenu_always.IsChecked = false;
                        }
                        pMenu_always.StaysOpenOnClick = true;
                        pMenu.Items.Add(pMenu_always);
                        #endregion

                        pMenu.Items.Add(new System.Windows.Controls.Separator());

                        pMenu_exit.Header = resStr["menu_exit"].ToString();
                        pMenu.Items.Add(pMenu_exit);

                        // 左鍵時，一定要先呼叫主視窗，再進行關閉
                        if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                        {
                            if (!VGA_internalDIS.driverstatus || !VGA_externalDIS.driverstatus)
                            {
                                // 左鍵時，一定要先呼叫主視窗，再進行關閉
                                if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Left")
                                {
                                    _DriverTips.hasDriver = false;
                                    this.Hide();
                                    _DriverTips.Show();
                                    _DriverTips.Activate();
                                }

                            }
                            else
                            {
                                this.Show();
                            }
                        }

                    }
                }


                // 確認顯卡狀態，如果沒有驅動程式，就取消Enable
                if (!VGA_externalDIS.driverstatus)
                {
                    // Applied after every branch: without a vendor driver on the external record,
                    // both GPU entries are disabled whatever the branch set.
                    pMenu_gpu1.IsEnabled = false;
                    pMenu_gpu2.IsEnabled = false;
                }


            }
            catch (Exception)
            {

            }

            #region 右鍵選單
            // A right click opens the rebuilt menu; since it is not attached to an element, it
            // opens at the mouse pointer. Left clicks were handled in the branches above.
            if ((((System.Windows.Forms.MouseEventArgs)(e)).Button.ToString()) == "Right")
            {
                pMenu.IsOpen = true;
            }
            #endregion

            // Setting IsOpen does not block, so the timer restarts while the menu may still be
            // open.
            pTimer.Start();
        }

        // 右鍵菜單勾選對應
        private void _ContentMenu_VGA_Item()
        {
            // Headers are copied from the device labels, so they show the names from the latest
            // polls.
            if (VGA_internalDIS.driverstatus)
            {
                pMenu_gpu1.Header = device1.Content;
                pMenu.Items.Add(pMenu_gpu1);
            }

            if (VGA_externalDIS.driverstatus)
            {
                pMenu_gpu2.Header = device2.Content;
                pMenu.Items.Add(pMenu_gpu2);
            }
        }


        private void pMenu_exit_Click(object sender, RoutedEventArgs e)
        {
            // Hides the tray icon before shutdown so no icon lingers after exit, then closes both
            // secondary windows.
            Myicon.Visible = false;
            pMenu.IsOpen = false;
            if (_About != null)
                _About.Close();
            _DriverTips.Close();
            System.Windows.Application.Current.Shutdown();
        }

        private void pMenu_open_Click(object sender, RoutedEventArgs e)
        {
            // Shows the main window and closes the menu.
            this.Visibility = Visibility.Visible;
            pMenu.IsOpen = false;
        }



        public void pMenu_settings_Click(object sender, RoutedEventArgs e)
        {
            // settingClick ignores its arguments, so null is enough here.
            settingClick(sender, null);
        }

        public void pMenu_gpu1_Click(object sender, RoutedEventArgs e)
        {
            // A menu pick is applied at once: it stages the choice and runs okClick, which
            // switches devices, saves the settings and hides the window.
            _select_internal_temp = true;
            _flag_user_click_button = true;
            okClick(sender, null);
            pMenu.IsOpen = false;
        }
        public void pMenu_gpu2_Click(object sender, RoutedEventArgs e)
        {
            _select_internal_temp = false;
            _flag_user_click_button = true;
            okClick(sender, null);
            pMenu.IsOpen = false;
        }

        public void pMenu_always_Click(object sender, RoutedEventArgs e)
        {

            // Toggles the check box and the menu check together. SaveSettingsToINI then copies the
            // current _select_internal_temp into _select_internal_always when the box becomes
            // ticked.
            if (checkBox.IsChecked == true)
            {
                checkBox.IsChecked = pMenu_always.IsChecked = false;
            }
            else
            {
                checkBox.IsChecked = pMenu_always.IsChecked = true ;
            }

            SaveSettingsToINI();

        }

        #endregion

        #region 切換顯卡功能
        // 取消顯卡
        private bool disableGPU(string devID)
        {
            // Runs devcon.exe from the executable's folder with an argument such as disable
            // "PCI\VEN_A&DEV_B". With no leading @, devcon matches it as a hardware ID, not an
            // instance ID. The UI thread blocks until devcon exits.
            try
            {
                using (Process _Process = new Process())
                {
                    _Process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    _Process.StartInfo.Arguments = "disable \"" + devID + "\"";
                    _Process.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\devcon.exe";
                    _Process.Start();
                    _Process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // devcon.exe 不存在或無法啟動時通知使用者
                Myicon.ShowBalloonTip(3000, resStr["app_name"].ToString(), ex.Message, System.Windows.Forms.ToolTipIcon.Error);
                // Reached when devcon.exe cannot be started; the error text is shown as a balloon
                // on the tray icon for 3000 ms.
                return false;
            }
            // Returns false only when devcon could not be started; its exit code is not checked,
            // and callers ignore the result.
            return true;
        }

        // 啟動顯卡
        private bool enableGPU(string devID)
        {
            // Same as disableGPU, with enable in place of disable.
            try
            {
                using (Process _Process = new Process())
                {
                    _Process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    _Process.StartInfo.Arguments = "enable \"" + devID + "\"";
                    _Process.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\devcon.exe";
                    _Process.Start();
                    _Process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // devcon.exe 不存在或無法啟動時通知使用者
                Myicon.ShowBalloonTip(3000, resStr["app_name"].ToString(), ex.Message, System.Windows.Forms.ToolTipIcon.Error);
                return false;
            }
            // true only means devcon ran to exit; its exit code is not read.
            return true;
        }
        #endregion

        // 配面視窗可拖曳
        private void mouseDownForm(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the left
            // button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
