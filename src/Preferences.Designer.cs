namespace RemoteBatteryWatcherWM {
    partial class Preferences {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.button1 = new System.Windows.Forms.Button();
            this.chkServerGoogle = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbInterval = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblAuthorized = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Paste";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 17);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(234, 33);
            this.button1.TabIndex = 0;
            this.button1.Text = "Google Authentication Start";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // chkServerGoogle
            // 
            this.chkServerGoogle.Enabled = false;
            this.chkServerGoogle.Location = new System.Drawing.Point(1, 193);
            this.chkServerGoogle.Name = "chkServerGoogle";
            this.chkServerGoogle.Size = new System.Drawing.Size(218, 23);
            this.chkServerGoogle.TabIndex = 1;
            this.chkServerGoogle.Text = "Server Mode";
            this.chkServerGoogle.Visible = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(25, 213);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(202, 45);
            this.label1.Text = "If you would like to share battery informations of this device, check it ON.";
            this.label1.Visible = false;
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(3, 72);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(234, 21);
            this.txtCode.TabIndex = 3;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(184, 99);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(52, 26);
            this.button2.TabIndex = 4;
            this.button2.Text = "Auth";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(5, 57);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(231, 15);
            this.label2.Text = "Paste CODE displayed on browser and press Auth.";
            // 
            // cmbInterval
            // 
            this.cmbInterval.Location = new System.Drawing.Point(106, 143);
            this.cmbInterval.Name = "cmbInterval";
            this.cmbInterval.Size = new System.Drawing.Size(131, 22);
            this.cmbInterval.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(0, 144);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Update Interval";
            // 
            // lblAuthorized
            // 
            this.lblAuthorized.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.lblAuthorized.ForeColor = System.Drawing.Color.Red;
            this.lblAuthorized.Location = new System.Drawing.Point(187, 5);
            this.lblAuthorized.Name = "lblAuthorized";
            this.lblAuthorized.Size = new System.Drawing.Size(50, 12);
            this.lblAuthorized.Text = "Authorized";
            this.lblAuthorized.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblAuthorized.Visible = false;
            // 
            // Preferences
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.lblAuthorized);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbInterval);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkServerGoogle);
            this.Controls.Add(this.button1);
            this.Menu = this.mainMenu1;
            this.Name = "Preferences";
            this.Text = "Preferences";
            this.Load += new System.EventHandler(this.Preferences_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Preferences_Closing);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox chkServerGoogle;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbInterval;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblAuthorized;
        private System.Windows.Forms.MenuItem menuItem1;
    }
}
