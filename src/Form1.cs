/*
 * Shows one block per device with an icon, the device name, the time since its last update and its
 * battery level. On load the form installs a Settings and Refresh menu, starts a refresh and
 * writes two launcher shortcuts beside the executable. A refresh runs on a worker thread that
 * reloads the battery data, saves it to the cloud when server mode is on, and then uses Invoke to
 * run makeScreen on the UI thread. Opening Settings sets a flag so that the Deactivate handler
 * does not close the form. After the dialog closes, the settings are read again and the timer is
 * started or stopped to match them.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Text;
using System.IO;

namespace RemoteBatteryWatcherWM {
    /// <summary>
    /// バッテリー情報をリスト表示するフォーム
    /// </summary>
    public partial class Form1 : Form {
        
        /// <summary>
        /// The worker thread fills this object and makeScreen reads it later on the UI thread, so
        /// the reads always follow a completed setBatteryInformations call.
        /// </summary>
        private BatteryInformation batteryInformation;
        /// <summary>
        /// Read for SERVER_MODE_GOOGLE, and reloaded after Preferences has written its settings.
        /// </summary>
        private SettingControl settingControl;

        /// <summary>
        /// True only while the Preferences dialog is shown modally; Form1_Deactivate reads it.
        /// </summary>
        private bool dialogDisplaying;


        /// <summary>
        /// デフォルトのコンストラクタ
        /// </summary>
        public Form1(){
            InitializeComponent();
            this.batteryInformation = new BatteryInformation();
            settingControl = new SettingControl();
        }

        /// <summary>
        /// キーを押したときに呼ばれるイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_KeyDown(object sender, KeyEventArgs e){
            switch(e.KeyCode){
                case System.Windows.Forms.Keys.Up:
                    break;
                case System.Windows.Forms.Keys.Down:
                    break;
                case System.Windows.Forms.Keys.Left:
                    break;
                case System.Windows.Forms.Keys.Right:
                    break;
            }
        }


        /// <summary>
        /// フォームがロードしたときに呼ばれるイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Load(object sender, System.EventArgs e){
            MainMenu mainMenu = new MainMenu();
            MenuItem menuSetting = new MenuItem();
            MenuItem menuRefresh = new MenuItem();


            menuSetting.Text = "Settings";
            menuRefresh.Text = "Refresh";

            mainMenu.MenuItems.Add(menuSetting);
            mainMenu.MenuItems.Add(menuRefresh);

            // Settings goes to menuItem1_Click and Refresh to menuItem2_Click.
            menuSetting.Click += new System.EventHandler(this.menuItem1_Click);
            menuRefresh.Click += new System.EventHandler(this.menuItem2_Click);

            this.Menu = mainMenu;

            // Returns at once, and the screen is drawn later when the worker thread calls Invoke,
            // so the shortcut files below are written while data may still be loading.
            refreshDataAndScreen();

            // FileMode.Create replaces any existing file, so both shortcut files are rewritten on
            // every load.
            CreateShortCut(Defines.SHORTCUT_START, Defines.ARG_AUTO_LAUNCH);
            CreateShortCut(Defines.SHORTCUT_STOP, Defines.ARG_CANCEL_LAUNCH);
        }

        /// <summary>
        /// スタートアップのバッチを作成する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="option"></param>
        private void CreateShortCut(string path, string option) {
            Common common = new Common();
            string assemblyPath = common.GetAssemblyPath();
            // The shortcut text is a character count, '#', the quoted program path, then the
            // argument. The count is the length of the command after '#': a 30-character program
            // path and "-autolaunch" (11) give 30+11+3 = 44, for the two quotes and the space.
            string shortcut = string.Format("{0}#\"{1}\" {2}", assemblyPath.Length + option.Length + 3, assemblyPath, option);
            // The count in the text is measured in characters, while the bytes follow the system
            // default encoding, so for a path with multibyte characters the count and the byte
            // length differ.
            byte[] contents = Encoding.Default.GetBytes(shortcut);
            // An I/O failure here is not caught and passes up to Form1_Load.
            FileStream fs = new FileStream(common.GetAssemblyDirectory() + "\\" + path, FileMode.Create);
            log.Info("CreateShortCut to " + fs.Name);
            fs.Write(contents, 0, contents.Length);
            fs.Close();
        }

        
        /// <summary>
        /// クラウド保存のタイマーを起動する
        /// </summary>
        private void runTimer() {
            log.Debug(string.Format("runTimer: SERVER_MODE_GOOGLE={0}", settingControl.SERVER_MODE_GOOGLE));
            // In server mode the shared timer in Program is started; otherwise it is stopped, so
            // calling this again after a settings change applies the new mode.
            if (settingControl.SERVER_MODE_GOOGLE) {
                Program.runTimer();
            }
            else {
                Program.stopTimer();
            }
        }

        /// <summary>
        /// クラウド保存のタイマーを再設定する
        /// </summary>
        public void reinitTimer() {
            // Public entry point, called after the Preferences dialog closes so that a changed
            // server mode takes effect.
            runTimer();
        }
        

        /// <summary>
        /// バッテリー情報を最新化して、新しいデータでフォームを描画する
        /// </summary>
        private void refreshDataAndScreen() {
            log.Debug("refreshData start");

            // Each call starts its own worker thread and returns without waiting for it.
            Thread th;
            th = new Thread(getNewData);
            th.Start();
        }


        /// <summary>
        /// バッテリー情報を最新化する
        /// </summary>
        private void getNewData() {
            log.Debug("getNewData start");
            // Runs off the UI thread, so no control is touched until the Invoke below.
            this.batteryInformation.setBatteryInformations();

            log.Info("getNewData informations updated");
            if (settingControl.SERVER_MODE_GOOGLE) {
                // データをクラウドに保存する
                log.Debug("Form1_Load: saveBatteryInformations");
                this.batteryInformation.saveBatteryInformations();
            }
            else {
                log.Debug("Form1_Load: NOT save");
            }

            // フォームをリニュアルする
            try {
                // Invoke blocks this worker until makeScreen has finished on the UI thread.
                this.Invoke(new RefreshScreenDelegate(makeScreen));
            }
            catch (InvalidOperationException) {
                // 取得中にフォームが閉じられた(ハンドルが破棄された)ときは描画しない
            }
        }

        /// <summary>
        /// メニューをタップしたときのイベントハンドラ
        /// 設定画面を起動する
        /// 設定画面が開くとOSからnDeactivateされてしまうので、フラグで開いているか判断する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem1_Click(object sender, System.EventArgs e) {

            // ShowDialog blocks until Preferences closes, and its Closing handler writes the
            // settings before control returns here, so the reload below sees the new values.
            dialogDisplaying = true;
            Preferences pre = new Preferences();
            pre.ShowDialog();
            dialogDisplaying = false;

            // 設定画面が書き出した設定を読み直し、自動起動を再設定する
            settingControl.getSettingStructure();
            reinitTimer();
        }
        /// <summary>
        /// メニューをタップしたときのイベントハンドラ
        /// バッテリー情報を最新化する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem2_Click(object sender, System.EventArgs e) {
            refreshDataAndScreen();
        }

        /// <summary>
        /// /画面に表示するパーツを作る
        /// </summary>
        private void makeScreen() {
            log.Debug("makeScreen start");
            Common common = new Common();

            // The device list is read before the form is cleared, and it sets how many row blocks
            // are drawn.
            string[] deviceNameList = this.batteryInformation.getDeviceNameList();

            // Every existing control, including the old status bar, is disposed and rebuilt here,
            // so statusBar1 refers to a new instance by the end of this method.
            screenInit();

            // Each device takes a 65-pixel band. The icon sits at x 0, the captions at x 54 and
            // the values at x 138, with lines at offsets 0, 19 and 38. For index 2 the band starts
            // at 130 and the level line at 168.
            for (int index = 0; index < deviceNameList.Length; index++) {
                string deviceName = deviceNameList[index];

                Label label1 = new Label();
                label1.Text = "Device Name";
                label1.Location = new Point(54, index * 65);
                label1.Size = new Size(82, 19);
                this.Controls.Add(label1);

                TextBox tmptext1 = new TextBox();
                tmptext1.Text = deviceName;
                tmptext1.Location = new Point(138, index * 65);
                tmptext1.Size = new Size(99, 19);
                tmptext1.BorderStyle = BorderStyle.None;
                // Disabled, borderless text boxes serve as read-only value displays.
                tmptext1.Enabled = false;
                this.Controls.Add(tmptext1);

                Label label2 = new Label();
                label2.Text = "Last Update";
                label2.Location = new Point(54, 19 + index * 65);
                label2.Size = new Size(82, 19);
                this.Controls.Add(label2);

                TextBox tmptext2 = new TextBox();
                tmptext2.Text = elapseToString(this.batteryInformation.getLastUpdate(deviceName));
                tmptext2.Location = new Point(138, 19 + index * 65);
                tmptext2.Size = new Size(99, 19);
                tmptext2.BorderStyle = BorderStyle.None;
                tmptext2.Enabled = false;
                this.Controls.Add(tmptext2);



                Label label3 = new Label();
                label3.Text = "Battery Level";
                label3.Location = new Point(54, 38 + index * 65);
                label3.Size = new Size(82, 19);
                this.Controls.Add(label3);

                TextBox tmptext3 = new TextBox();
                // The level is shown with a percent sign, so 80 becomes "80%".
                tmptext3.Text = string.Format("{0}%", this.batteryInformation.getLevel(deviceName));
                tmptext3.Location = new Point(138, 38 + index * 65);
                tmptext3.Size = new Size(99, 19);
                tmptext3.BorderStyle = BorderStyle.None;
                tmptext3.Enabled = false;
                this.Controls.Add(tmptext3);


                // icon
                PictureBox picture = new PictureBox();
                picture.Location = new Point(0, index * 65);
                picture.Size = new Size(54, 54);
                picture.SizeMode = PictureBoxSizeMode.StretchImage;
                // The icon path depends on level code, expiry and AC state. Code 5, expired and on
                // AC gives "/icons/bat005_expire_ac.png" (with this platform's separator) under the
                // assembly directory, and the file must exist for the Bitmap to load.
                picture.Image = new Bitmap(common.GetAssemblyDirectory() +
                    getIconFileName(this.batteryInformation.getBatteryLevelCode(deviceName), this.batteryInformation.isExpired(deviceName), this.batteryInformation.isAc(deviceName)));
                this.Controls.Add(picture);
            }

            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            // The status bar shows when the screen was redrawn, not when the device data was
            // recorded.
            statusBar1.Text = "Last Update : " + System.DateTime.Now.ToString();
        }

        /// <summary>
        /// フォームをクリアする
        /// </summary>
        private void screenInit() {
            // 外したコントロールとアイコンの Bitmap は解放する
            Control[] controls = new Control[this.Controls.Count];
            // The controls are copied out before Clear empties the collection, so each one can
            // still be reached and disposed afterward.
            this.Controls.CopyTo(controls, 0);
            this.Controls.Clear();
            foreach (Control control in controls) {
                // Icon Bitmaps are disposed on their own because disposing the PictureBox is not
                // relied on to release its image.
                if (control is PictureBox && ((PictureBox)control).Image != null) {
                    ((PictureBox)control).Image.Dispose();
                }
                control.Dispose();
            }
            // Recreates the designer menu and status bar on the emptied form before makeScreen
            // adds the device rows.
            InitializeComponent();
        }

        /// <summary>
        /// バッテリー状態に対応するアイコンのファイル名を取得する
        /// </summary>
        /// <param name="code"></param>
        /// <param name="expire"></param>
        /// <param name="ac"></param>
        /// <returns></returns>
        private string getIconFileName(int code, bool expire, bool ac) {
            // The leading separator lets the result be appended directly to the assembly
            // directory, and {0:000} pads the code to three digits, so 12 becomes "bat012".
            string f_folder = Path.DirectorySeparatorChar + "icons" + Path.DirectorySeparatorChar;
            return f_folder + string.Format("bat{0:000}_{1}_{2}.png", code, expire ? "expire" : "noexpire", ac ? "ac" : "noac");
        }

        /// <summary>
        /// 日時を表示用に変換する
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private String elapseToString(DateTime dt) {
            string update;
            // Whole seconds are truncated at each unit. For example, 5400 seconds falls under
            // 24*3600, and 5400/3600 = 1.5 gives "1 hours ago". A time in the future gives a
            // negative diff, which takes the seconds branch.
            double diff = (DateTime.Now - dt).TotalSeconds;
            if (diff < 60) {
                update = string.Format("{0} sec ago", (int)diff);
            }
            else if (diff < 3600) {
                update = string.Format("{0} min ago", (int)(diff/60));
            }
            else if (diff < 24*3600) {
                update = string.Format("{0} hours ago", (int)(diff/3600));
            }
            else {
                update = string.Format("{0} days ago", (int)(diff / (3600 * 24)));
            }

            return update;
        }

        /// <summary>
        /// Has no parameters, to match makeScreen for use with Control.Invoke.
        /// </summary>
        private delegate void RefreshScreenDelegate();

        /// <summary>
        /// フォームがDeactivateされて非アクティブになったときのイベントハンドラ
        /// 設定画面を開いたときも同じイベントが発動するため、注意
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Deactivate(object sender, EventArgs e) {
            // Any other window coming forward closes this form, except while the Settings dialog
            // is open.
            if (!dialogDisplaying) {
                log.Debug("Form1_Deactivate");
                this.Close();
            }
        }

    }

}
