/*
 * Starts the application. It first points the log and order-receipt managers at a folder under the
 * user's local application data and deletes their expired files, then uses a named mutex so each
 * Windows user runs only one instance. A later launch forwards its first .evi argument to the
 * running instance over an IPC channel and exits, and the running instance hands each received
 * message to the main window on the UI thread. After registering the .evi association, it checks
 * for a release; if the app itself was replaced, it frees the mutex and channel and relaunches
 * with the update flag, and otherwise it shows the main window.
 */
using RenvaRen.Data;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.IPC;
using RenvaRen.Util.Update;
using RenvaRen.View;
using RenvaRen.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;

namespace RenvaRen
{
    /// <summary>
    /// App.xaml の相互作用ロジック（Mainは App.xaml から生成され、StartUp.Main から呼ばれる）
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// アップデート後の再起動を示す引数
        /// </summary>
        private const string UPDATED_ARGUMENT = "--Updated";

        private const string IPC_OBJECT_URI = "message";

        /// <summary>
        /// デバッグログを出力するか（メニューから有効にする）
        /// </summary>
        public static bool OutputDebugLog { get; set; }

        /// <summary>
        /// アップデート後の初回起動か（リリースノートを表示する）
        /// </summary>
        public static bool ShowReleaseNote { get; private set; }

        /// <summary>
        /// コマンドライン引数
        /// </summary>
        public string[] Args { get; private set; }

        /// <summary>
        /// Created already owned during startup and kept in a field while the app runs; its name
        /// marks this user's instance as running.
        /// </summary>
        private Mutex mInstanceMutex;

        private IpcServerChannel mIpcChannel;

        /// <summary>
        /// Because this is async void, startup resumes after each await, so the main window is
        /// created only once the update check has finished.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.Args = e.Args;
            // Set only on the relaunch started after an app update, which passes this flag as its
            // sole argument.
            ShowReleaseNote = e.Args.Contains(UPDATED_ARGUMENT);

            var appDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name);

            // ログと注文控えの出力先、保存期間を過ぎたファイルの削除
            foreach (LogFileManagerBase manager in new LogFileManagerBase[] { AppLogManager.SharedManager(), OrderDigitalReceiptFileManager.SharedManager(), OrderIndexReceiptFileManager.SharedManager() })
            {
                manager.SetApplicationDir(appDir);
                manager.DeleteExpiredLogFile();
            }

            // 二重起動時は作業データのパスを起動中のアプリに渡して終了する
            string portName = Assembly.GetExecutingAssembly().GetName().Name + "_" + Environment.UserName;
            // The name combines the assembly name and the Windows user name, so different users
            // each get their own instance; the same string is used as the IPC port name.
            this.mInstanceMutex = new Mutex(true, portName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                // Only an argument ending in ".evi" is forwarded; if there is none, FirstOrDefault
                // yields null and null is sent.
                this.SendMessageToFirstInstance(portName, e.Args.FirstOrDefault(t => t.EndsWith(".evi")));
                this.Shutdown();
                return;
            }
            this.mIpcChannel = new IpcServerChannel(portName);
            ChannelServices.RegisterChannel(this.mIpcChannel, false);
            var ipcData = new IpcData<string>();
            // Remoting calls arrive off the UI thread, so each message is posted to the
            // Dispatcher; if MainWindow is not yet a MainWindow, the null-conditional call drops
            // the message.
            ipcData.MessageReceived += message => this.Dispatcher.BeginInvoke(new Action(() => (this.MainWindow as MainWindow)?.MessageReceived(message)));
            RemotingServices.Marshal(ipcData, IPC_OBJECT_URI, typeof(IpcData<string>));

            // 作業データ(.evi)の関連付け
            try
            {
                RegistoryUtil.AssociateExtension(".evi", Assembly.GetExecutingAssembly().Location, Path.Combine(appDir, @"Resources\fileicon.ico"));
            }
            catch (Exception)
            {
                // 関連付けできなくても起動は続ける
            }

            // アップデート（アプリ本体が更新されたら再起動する）
            var releaseItem = await AppUpdate.GetLatestReleaseDefItem();
            if (releaseItem != null)
            {
                var updateResult = await AppUpdate.Update(releaseItem);
                if (updateResult.Item1 == AppUpdate.UpdateResult.AppUpdated)
                {
                    // Both are released before Process.Start so the new process can own the same
                    // mutex and port name; otherwise it would see itself as a second instance,
                    // forward its message and exit.
                    ChannelServices.UnregisterChannel(this.mIpcChannel);
                    this.mInstanceMutex.ReleaseMutex();
                    Process.Start(Assembly.GetExecutingAssembly().Location, UPDATED_ARGUMENT);
                    this.Shutdown();
                    return;
                }
            }

            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            this.UpdateAppSystemName();

            var window = new MainWindow { DataContext = new MainWindowViewModel() };
            this.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Registers a client channel and calls the receiver published by the running instance; any
        /// remoting failure is swallowed, and the message is then simply not delivered.
        /// </summary>
        private void SendMessageToFirstInstance(string portName, string message)
        {
            try
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                var ipcData = (IpcData<string>)Activator.GetObject(typeof(IpcData<string>), $"ipc://{portName}/{IPC_OBJECT_URI}");
                ipcData.OnMessageReceived(message);
            }
            catch (Exception)
            {
                // 起動中のアプリに渡せなくても何もしない
            }
        }

        /// <summary>
        /// アイコン・ボタンのテーマを切り替える
        /// </summary>
        internal void ChangeThemeColor(eColorTheme theme)
        {
            var dictionaries = this.Resources.MergedDictionaries;
            // Finds the theme dictionary currently merged by its source path; entries without a
            // Source are skipped by the null-conditional check.
            var current = dictionaries.FirstOrDefault(t => t.Source?.OriginalString.Contains("Resources/Theme/") == true);
            dictionaries.Remove(current);
            // The theme value's name becomes the file name; for example, a value named X loads
            // "Resources/Theme/X.xaml".
            dictionaries.Add(new ResourceDictionary { Source = new Uri($"Resources/Theme/{theme}.xaml", UriKind.Relative) });
        }

        /// <summary>
        /// システム名（設定がなければアプリ名）をリソースに反映する
        /// </summary>
        internal void UpdateAppSystemName()
        {
            var systemName = PreferenceManager.SharedPreference().AppSystemName;
            // A setting that is null, empty or only whitespace falls back to the localized
            // application name.
            this.Resources["AppSystemName"] = string.IsNullOrWhiteSpace(systemName) ? AppWords.GetString("IDS_COMMON_APP_NAME") : systemName;
        }
    }
}
