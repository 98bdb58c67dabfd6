/*
 * Keeps one battery record per device name in a list shared through the appstate web store.
 * setBatteryInformations reads this device's power status through GetSystemPowerStatusEx and
 * downloads the stored list through callAppState. It then replaces or appends this device's
 * record. saveBatteryInformations PUTs the whole list back, passing the version it last read or
 * wrote. Both calls share batteryList and currentStateVersion, so set must run before save for the
 * upload to carry this device's record and a current version. The getters look a record up by its
 * exact device name.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using CodeBetter.Json;

namespace RemoteBatteryWatcherWM {
    /// <summary>
    /// 各デバイスのバッテリー情報(デバイス名ごとに1件)を保持するクラス
    /// このデバイスの情報はcoredllから、他のデバイスの情報はappstateから取得する
    /// </summary>
    class BatteryInformation {

        /// <summary>
        /// Starts empty, so until setBatteryInformations runs, getDeviceNameList returns an empty
        /// array.
        /// </summary>
        private List<BatteryXMLStructure2> batteryList = new List<BatteryXMLStructure2>();
        /// <summary>
        /// appstateから読んだデータのバージョン。保存時に渡す
        /// </summary>
        private string currentStateVersion;

        #region win32
        /// <summary>
        /// GetSystemPowerStatusExで取得する電源状態
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS_EX {
            /// <summary>
            /// The native call fills this struct by position, so the order and the byte and uint
            /// widths of these fields must stay as they are.
            /// </summary>
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public uint BatteryLifeTime;
            public uint BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public uint BackupBatteryLifeTime;
            public uint BackupBatteryFullLifeTime;
        }

        /// <summary>
        /// 電源状態を取得する
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatusEx(out SYSTEM_POWER_STATUS_EX pSystemPowerStatusEx, bool fUpdate);
        #endregion

        /// <summary>
        /// このデバイスのバッテリー情報を作り、appstateから読んだ全デバイスのリストの自分の分と置き換える
        /// 読めなかったときは、このデバイスだけのリストになる
        /// </summary>
        public void setBatteryInformations() {
            SettingControl settingControl = new SettingControl();
            SYSTEM_POWER_STATUS_EX status;
            // Passing true asks for current driver values instead of cached ones.
            GetSystemPowerStatusEx(out status, true);

            BatteryXMLStructure2 own = new BatteryXMLStructure2();
            own.devicename = settingControl.DEVICE_NAME;
            own.datetime = DateTime.Now;
            own.batteryLevel = status.BatteryLifePercent;
            // Only ACLineStatus 1 (online) counts as AC. Every other value, offline or unknown, is
            // stored as not plugged.
            own.batteryPlugged = (status.ACLineStatus == 1) ? Defines.BatteryManager.BATTERY_PLUGGED_AC : Defines.BatteryManager.BATTERY_PLUGGED_NO;
            // The interval in seconds travels with the record, so any reader can judge staleness
            // with isExpired.
            own.interval = Program.getInterval(settingControl);

            List<BatteryXMLStructure2> list = new List<BatteryXMLStructure2>();
            // Reset before the read, so that after a failed read the next save sends no version
            // parameter.
            currentStateVersion = null;
            try {
                // The reply is a JSON object of strings. Its data entry is itself a JSON text that
                // readData parses again.
                Dictionary<string, string> state = Converter.Deserialize<Dictionary<string, string>>(callAppState("GET", Defines.GET_APPSTATE_URL, null));
                currentStateVersion = state[Defines.PUT_APPSTATE_CURRENT_STATE_VERSION.key];
                list = readData(state[Defines.PUT_APPSTATE_DATA.key]);
            }
            catch (WebException exc) {
                HttpWebResponse response = exc.Response as HttpWebResponse;
                // A 404 just means nothing has been stored yet. The list stays empty, so the
                // result holds only this device.
                if (response != null && response.StatusCode == HttpStatusCode.NotFound) {
                    log.Info("setBatteryInformations: nothing stored yet");
                }
                else {
                    log.Error(string.Format("Exception : {0}", exc.Message));
                }
            }
            catch (Exception exc) {
                // Any other failure, such as an unparsable reply or a missing key, is only logged
                // and the code goes on with what it has.
                log.Error(string.Format("Exception : {0}", exc.Message));
            }

            // Matching is exact and case-sensitive, and only the first match is replaced. A new
            // device is appended at the end.
            int index = list.FindIndex(delegate(BatteryXMLStructure2 b) { return b.devicename == own.devicename; });
            if (index >= 0) {
                list[index] = own;
            }
            else {
                list.Add(own);
            }
            batteryList = list;
        }

        /// <summary>
        /// appstateのデータを読む。旧パネルは1台分のレコードだけを保存していた
        /// </summary>
        private List<BatteryXMLStructure2> readData(string data) {
            // A leading '[' marks the list format. Anything else is read as one record in the old
            // single-record format.
            if (data.TrimStart().StartsWith("[")) {
                return Converter.Deserialize<List<BatteryXMLStructure2>>(data);
            }
            BatteryXMLStructure2 old = Converter.Deserialize<BatteryXMLStructure2>(data);
            // The old format has no usable name or interval, so both are overwritten with fixed
            // values, and that record shows as one device.
            old.devicename = Defines.OLD_DEVICE_NAME;
            old.interval = Defines.OLD_INTERVAL;
            List<BatteryXMLStructure2> list = new List<BatteryXMLStructure2>();
            list.Add(old);
            return list;
        }

        /// <summary>
        /// 全デバイスのリストをappstateに保存する
        /// </summary>
        public void saveBatteryInformations() {
            string url = Defines.GET_APPSTATE_URL;
            // Sends the version from the last read or save. On a first upload, with no version
            // known, the parameter is left out.
            if (currentStateVersion != null) {
                url += "?" + Defines.PUT_APPSTATE_CURRENT_STATE_VERSION.key + "=" + Uri.EscapeDataString(currentStateVersion);
            }
            Dictionary<string, string> body = new Dictionary<string, string>();
            body.Add(Defines.PUT_APPSTATE_KIND.key, Defines.PUT_APPSTATE_KIND.value);
            body.Add(Defines.PUT_APPSTATE_DATA.key, Converter.Serialize(batteryList));
            try {
                Dictionary<string, string> result = Converter.Deserialize<Dictionary<string, string>>(callAppState("PUT", url, Converter.Serialize(body)));
                // Keeps the returned version, so a later save from the same instance sends it.
                currentStateVersion = result[Defines.PUT_APPSTATE_CURRENT_STATE_VERSION.key];
                log.Info("saveBatteryInformations: saved as version " + currentStateVersion);
            }
            catch (Exception exc) {
                // On failure the previous version is kept and nothing is thrown to the caller.
                log.Error(string.Format("Exception : {0}", exc.Message));
            }
        }

        /// <summary>
        /// appstateを保存したアクセストークンで呼ぶ。401ならトークンを更新してもう一度呼ぶ
        /// </summary>
        private string callAppState(string method, string url, string body) {
            GoogleOAuth goauth = new GoogleOAuth();
            try {
                return GoogleOAuth.httpRequest(method, url, "application/json", body, goauth.getAccessToken());
            }
            catch (WebException exc) {
                HttpWebResponse response = exc.Response as HttpWebResponse;
                // Retries only when the reply is a 401 and a refresh token was exchanged
                // successfully. Every other error, or a failed refresh, reaches the caller. There
                // is at most one retry, made with the newly saved token.
                if (response == null || response.StatusCode != HttpStatusCode.Unauthorized || !goauth.refreshToken()) {
                    throw;
                }
                log.Info("callAppState: token refreshed");
                return GoogleOAuth.httpRequest(method, url, "application/json", body, goauth.getAccessToken());
            }
        }

        /// <summary>
        /// Names come in list order, so after setBatteryInformations this device is last unless its
        /// record was already stored.
        /// </summary>
        public string[] getDeviceNameList() {
            string[] names = new string[batteryList.Count];
            for (int i = 0; i < names.Length; i++) {
                names[i] = batteryList[i].devicename;
            }
            return names;
        }

        private BatteryXMLStructure2 find(string deviceName) {
            return batteryList.Find(delegate(BatteryXMLStructure2 b) { return b.devicename == deviceName; });
        }

        public DateTime getLastUpdate(string deviceName) {
            return find(deviceName).datetime;
        }

        public int getLevel(string deviceName) {
            return find(deviceName).batteryLevel;
        }

        /// <summary>
        /// アイコンのコード。20%刻みに丸めて0から5
        /// </summary>
        public int getBatteryLevelCode(string deviceName) {
            // Adds 10 and divides by 20 in integer arithmetic: 9 gives 19/20 = 0, 10 gives 1, 30
            // gives 2, and 100 gives 5. The Min caps larger values, so 200 gives 10, which is
            // capped to 5.
            return Math.Min((getLevel(deviceName) + 10) / 20, 5);
        }

        /// <summary>
        /// 最終更新が更新インターバルの2倍より古いか
        /// </summary>
        public bool isExpired(string deviceName) {
            BatteryXMLStructure2 battery = find(deviceName);
            // Expiry happens after twice the record's interval. With interval 60, a record 100 s
            // old is current and one 140 s old is expired.
            return battery.datetime.AddSeconds(battery.interval * 2) < DateTime.Now;
        }

        public bool isAc(string deviceName) {
            // Any value other than "not plugged" counts as AC, so USB charging returns true.
            return find(deviceName).batteryPlugged != Defines.BatteryManager.BATTERY_PLUGGED_NO;
        }
    }
}
