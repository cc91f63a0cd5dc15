/*
 * Drives a USB device through a native library: eight checkboxes make up one output byte that is
 * sent on every click, and a connection checkbox shows or toggles the link. A device-change window
 * message restarts a one-shot timer, and when that timer fires it tries to reconnect. Because the
 * timer fires off the UI thread, it hands the reconnect and the checkbox update to the Dispatcher.
 * The message hook can only be attached in OnSourceInitialized, once the window handle exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Timers;

namespace WpfApplication1
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        const int WM_DEVICECHANGE = 0x219;

        System.Timers.Timer aTimer = null;

        public MainWindow()
        {
            InitializeComponent();

            aTimer = new System.Timers.Timer(1000);
            // This overrides the 1000 passed to the constructor, so the delay in effect is 500 ms.
            aTimer.Interval = 500;
            aTimer.Enabled = false;
            // Each start elapses once: the timer stops itself, so a restart from WndProc is never
            // undone by an elapse that was already under way, and each burst triggers one attempt.
            aTimer.AutoReset = false;
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        private delegate void DeviceChangedMaybe();
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread; the timer has already stopped itself (AutoReset is false).
            DeviceChangedMaybe dcs = new DeviceChangedMaybe(delegate
            {
                // The connect result replaces the checkbox state, so a failed reconnect clears it.
                cbConnected.IsChecked = KemoUsb.Connect();
            });
            this.Dispatcher.BeginInvoke(dcs, null);  // BeginInvoke()で非同期に実行
        }
        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            // Each checked box sets one bit, with checkBox1 as the lowest; for example, boxes 1
            // and 3 checked give 0x05.
            byte buf = 0;
            if (checkBox1.IsChecked == true) buf |= 0x01;
            if (checkBox2.IsChecked == true) buf |= 0x02;
            if (checkBox3.IsChecked == true) buf |= 0x04;
            if (checkBox4.IsChecked == true) buf |= 0x08;
            if (checkBox5.IsChecked == true) buf |= 0x10;
            if (checkBox6.IsChecked == true) buf |= 0x20;
            if (checkBox7.IsChecked == true) buf |= 0x40;
            if (checkBox8.IsChecked == true) buf |= 0x80;
            KemoUsb.SetState(buf);
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            cbConnected.IsChecked = KemoUsb.Connect();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // ウインドウメッセージを受けるイベントを追加する
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                // Turning the timer off and on restarts its countdown, so each new message pushes
                // the reconnect attempt back another 500 ms.
                aTimer.Enabled = false;
                aTimer.Enabled = true;
            }
            // Leaving handled false lets WPF go on processing every message.
            handled = false;
            return IntPtr.Zero;
        }

        private void cbConnected_Click(object sender, RoutedEventArgs e)
        {
            // When Connect fails, the box is unchecked again; unchecking it disconnects without
            // reading any result.
            if (cbConnected.IsChecked == true) cbConnected.IsChecked = KemoUsb.Connect();
            else KemoUsb.Disconnect();
        }
    }
    /// <summary>
    /// Exposes the library's exports as static methods; by default each Boolean result is
    /// marshalled as a 4-byte Win32 BOOL.
    /// </summary>
    class KemoUsb
    {
        [System.Runtime.InteropServices.DllImport(@"../../../../../kemoUsb.dll", EntryPoint = "kemousb_Connect")]
        public static extern Boolean Connect();

        [System.Runtime.InteropServices.DllImport(@"../../../../../kemoUsb.dll", EntryPoint = "kemousb_Disconnect")]
        public static extern void Disconnect();

        [System.Runtime.InteropServices.DllImport(@"../../../../../kemoUsb.dll", EntryPoint = "kemousb_Connected")]
        public static extern Boolean Connected();

        [System.Runtime.InteropServices.DllImport(@"../../../../../kemoUsb.dll", EntryPoint = "kemousb_SetState")]
        public static extern Boolean SetState(byte state);
    }
}
