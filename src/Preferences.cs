/*
 * Settings dialog that shows whether a token is already held, opens the authorization page,
 * exchanges a pasted code for a token, and sets the update interval. Load binds the interval combo
 * box to Defines.INTERVAL_PROPERTIES before it selects the saved value. Closing copies the form
 * values into SettingControl and writes them out, and Form1 reads them back after ShowDialog
 * returns. GoogleOAuth handles opening the page, requesting the token and checking whether one is
 * available.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace RemoteBatteryWatcherWM {
    /// <summary>
    /// 設定画面のフォーム
    /// </summary>
    public partial class Preferences : Form {

        /// <summary>
        /// A separate instance from Form1's, so the two forms share settings only through what
        /// writeXML saves.
        /// </summary>
        private SettingControl settingControl;
        private GoogleOAuth goauth;

        /// <summary>
        /// デフォルトのコンストラクタ
        /// </summary>
        public Preferences(){
            InitializeComponent();

            this.settingControl = new SettingControl();
            this.goauth = new GoogleOAuth();

            // Replaces the designer menu with a Paste item that is wired to menuItem1_Click.
            MainMenu mainMenu = new MainMenu();
            MenuItem clipboardMenu = new MenuItem();
            clipboardMenu.Text = "Paste";
            mainMenu.MenuItems.Add(clipboardMenu);

            clipboardMenu.Click += new System.EventHandler(this.menuItem1_Click);

            this.Menu = mainMenu;
        }
        /// <summary>
        /// コピペメニューをタップしたときのイベントハンドラ
        /// 対象フィールドにフォーカスがあるなら、クリップボードからフィールドにコピーする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem1_Click(object sender, System.EventArgs e) {
            // Pasting works only while the code box has focus, and only text on the clipboard is
            // used. It replaces the box's content rather than inserting at the cursor.
            if (this.txtCode.Focused) {
                IDataObject clipboardData = Clipboard.GetDataObject();
                if (clipboardData.GetDataPresent(DataFormats.Text)) {
                    this.txtCode.Text = (string)clipboardData.GetData(DataFormats.Text);
                }
            }
        }

        /// <summary>
        /// フォームがクローズされるときのイベントハンドラ
        /// 画面に表示した内容を設定ファイルに書き出す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Preferences_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The designer hides and disables this checkbox, so the value saved here is the one
            // Load copied in from the existing settings.
            settingControl.SERVER_MODE_GOOGLE = this.chkServerGoogle.Checked;
            // SelectedValue is the ID column, which holds seconds as a string, so "5 min" saves
            // 300.
            settingControl.INTERVAL = int.Parse(this.cmbInterval.SelectedValue.ToString());

            // Writes on every close, whether or not anything changed.
            settingControl.writeXML();
        }
        /// <summary>
        /// フォームがロードされたときのイベントハンドラ
        /// OAuth認証されているかをチェックし、メッセージを出力する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Preferences_Load(object sender, System.EventArgs e) {
            this.chkServerGoogle.Checked = settingControl.SERVER_MODE_GOOGLE;
            // The combo box must be bound before SelectedValue is set; otherwise there is no row
            // for the value to match.
            setComboboxData();

            // A stored interval of 0 counts as unset and is replaced by the default from the
            // resources.
            if (settingControl.INTERVAL == 0) {
                settingControl.INTERVAL = int.Parse(Properties.Resources.INTERVAL_INIT);
            }
            // The string form is matched against the ID column, so 600 selects "10 min".
            this.cmbInterval.SelectedValue = settingControl.INTERVAL.ToString();

            if (goauth.isTokenAvailable()) {
                this.lblAuthorized.Visible = true;
            }
            else {
                this.lblAuthorized.Visible = false;
            }
        }
        /// <summary>
        /// バッテリー情報を更新する設定インターバルのコンボボックスのデータバインド
        /// </summary>
        private void setComboboxData() {
            // ID holds the interval in seconds as a string and NAME holds the label the user sees;
            // the column names match ValueMember and DisplayMember below.
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("ID", typeof(string)));
            dt.Columns.Add(new DataColumn("NAME", typeof(string)));

            for (int i = 0; i < Defines.INTERVAL_PROPERTIES.GetLength(0); i++) {
                DataRow dr = dt.NewRow();
                dr["ID"] = Defines.INTERVAL_PROPERTIES[i, 0];
                dr["NAME"] = Defines.INTERVAL_PROPERTIES[i, 1];
                dt.Rows.Add(dr);
            }
            // Marks the new rows as unchanged, since the table is only used as a binding source.
            dt.AcceptChanges();

            this.cmbInterval.DataSource = dt;
            this.cmbInterval.DisplayMember = "NAME";
            this.cmbInterval.ValueMember = "ID";
        }
        /// <summary>
        /// ウェブブラウザを起動して、認証ページを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, System.EventArgs e) {
            // A false result means the page could not be opened, and an error message from the
            // resources is shown.
            if (!goauth.OpenRequestOAuthURL()) {
                MessageBox.Show(Properties.Resources.PageOpenFaild, Properties.Resources.LabelError, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// 認証ページで入力したCODEをもとにHTTP通信してトークンを取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button2_Click(object sender, System.EventArgs e) {

            // An empty code box returns without a message and without sending a request.
            if (this.txtCode.Text == string.Empty) {
                return;
            }

            // On success the Authorized label is shown, matching the check that Load makes, and on
            // failure it is hidden again.
            if (!goauth.createToken(this.txtCode.Text)) {
                this.lblAuthorized.Visible = false;
                MessageBox.Show("Faild to obtain token.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            else {
                this.lblAuthorized.Visible = true;
                MessageBox.Show("Authentication success!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }

        }
    }
}
