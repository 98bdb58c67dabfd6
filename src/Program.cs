/*
 * Main chooses one of three modes from its arguments. With the auto-launch argument it refreshes
 * this device's record, uploads it in Google mode and schedules the next launch, without opening a
 * window. With the cancel argument it removes the scheduled launch. Otherwise it shows Form1.
 * runTimer and stopTimer wrap PowerControl's scheduling, and getInterval supplies the seconds used
 * for both the schedule and the uploaded record.
 */
using System;
using System.Windows.Forms;

namespace RemoteBatteryWatcherWM {
    /// <summary>
    /// アプリケーションの開始点
    /// </summary>
    static class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// 自動起動の引数ならウィンドウを出さずにバッテリー情報を保存して次回の起動を予約し、
        /// 取り消しの引数なら予約を取り消す。それ以外はメインフォームを表示する。
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            // The argument may appear at any position. If both arguments are given, auto launch
            // wins because it is checked first.
            if (Array.IndexOf(args, Defines.ARG_AUTO_LAUNCH) >= 0) {
                log.Info("Main: auto launch");
                PowerControl powerControl = new PowerControl();
                // Called with false before the network work and with true once the next launch is
                // scheduled, so the work runs between the two calls.
                powerControl.changeSleeping(false);

                // Form1.getNewData と同じ手順でバッテリー情報を最新化し、クラウドに保存する
                SettingControl settingControl = new SettingControl();
                BatteryInformation batteryInformation = new BatteryInformation();
                batteryInformation.setBatteryInformations();
                // The record is read in every mode, but uploaded only when Google mode is set.
                if (settingControl.SERVER_MODE_GOOGLE) {
                    batteryInformation.saveBatteryInformations();
                }
                // Rescheduling happens even when the upload failed, since saveBatteryInformations
                // only logs its errors.
                runTimer();

                powerControl.changeSleeping(true);
            }
            else if (Array.IndexOf(args, Defines.ARG_CANCEL_LAUNCH) >= 0) {
                log.Info("Main: cancel launch");
                stopTimer();
            }
            else {
                Application.Run(new Form1());
            }
        }

        /// <summary>
        /// 予約済みの自動起動を取り消してから、設定インターバル後の自動起動を予約する
        /// </summary>
        public static void runTimer() {
            // Cancelling first leaves only one pending launch.
            stopTimer();
            // Converts seconds to milliseconds, so 600 s becomes 600000.
            PowerControl.setFrequentryLaunch(getInterval(new SettingControl()) * 1000);
        }

        /// <summary>
        /// 予約済みの自動起動を取り消す
        /// </summary>
        public static void stopTimer() {
            new PowerControl().cancelFrequentryLaunch();
        }

        /// <summary>
        /// 更新インターバル(秒)。未設定(0)の間はリソースの初期値
        /// </summary>
        internal static int getInterval(SettingControl settingControl) {
            if (settingControl.INTERVAL == 0) {
                // 0 means unset. The resource string is parsed on each call, and a non-numeric
                // value would throw FormatException.
                return int.Parse(Properties.Resources.INTERVAL_INIT);
            }
            return settingControl.INTERVAL;
        }
    }
}
