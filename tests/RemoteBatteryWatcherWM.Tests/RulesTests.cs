/*
 * Checks the rules the jobs rely on. Records in the shared list give the level code, expiry and AC
 * state, and a record in the old single format is read as the legacy device with its forced
 * interval. A rejected token is refreshed and the call retried, while a missing token leaves only
 * this device. The settings file keeps the interval and name but forces the other values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeBetter.Json;
using Xunit;

namespace RemoteBatteryWatcherWM.Tests {
    /// <summary>The rules that the jobs rest on: the shared list's records, the token, the settings file.</summary>
    [Collection("stand-ins")]
    public class RulesTests {

        /// <summary>
        /// Every record gets a 60 s interval, so it expires once it is more than 120 s old.
        /// </summary>
        private static BatteryXMLStructure2 record(string name, int level, int secondsAgo, int plugged) {
            BatteryXMLStructure2 battery = new BatteryXMLStructure2();
            battery.devicename = name;
            battery.batteryLevel = level;
            battery.datetime = DateTime.Now.AddSeconds(-secondsAgo);
            battery.interval = 60;
            battery.batteryPlugged = plugged;
            return battery;
        }

        private static BatteryInformation read() {
            BatteryInformation information = new BatteryInformation();
            information.setBatteryInformations();
            return information;
        }

        [Fact]
        public void LevelCodeExpiryAndAcFollowEachRecord() {
            StandIns.Delete("setting.xml");
            StandIns.Authorize();
            // Three stored records. This device has no record yet, so it is appended after them.
            StandIns.PutState(Converter.Serialize(new BatteryXMLStructure2[] {
                record("low", 9, 0, Defines.BatteryManager.BATTERY_PLUGGED_NO),
                record("usb", 10, 100, Defines.BatteryManager.BATTERY_PLUGGED_USB),
                record("full", 100, 140, Defines.BatteryManager.BATTERY_PLUGGED_AC) }));
            BatteryInformation information = read();

            Assert.Equal(new string[] { "low", "usb", "full", new SettingControl().DEVICE_NAME }, information.getDeviceNameList());
            // Level codes: 9 gives 19/20 = 0, 10 gives 1, and 100 gives 5.
            Assert.Equal(0, information.getBatteryLevelCode("low"));
            Assert.Equal(1, information.getBatteryLevelCode("usb"));
            Assert.Equal(5, information.getBatteryLevelCode("full"));
            // With 120 s allowed, 100 s is current and 140 s is expired.
            Assert.False(information.isExpired("usb"));
            Assert.True(information.isExpired("full"));
            Assert.False(information.isAc("low"));
            // USB charging counts as AC.
            Assert.True(information.isAc("usb"));
        }

        [Fact]
        public void OldPanelsSingleRecordIsTheLegacyDeviceWithItsInterval() {
            StandIns.Authorize();
            BatteryXMLStructure2 panel = record("panel", 50, 130, Defines.BatteryManager.BATTERY_PLUGGED_AC);
            // readData replaces this 600 s interval with OLD_INTERVAL. The record expiring at 130
            // s shows that 600, which would allow 1200 s, is not the value used.
            panel.interval = 600;
            StandIns.PutState(Converter.Serialize(panel));
            BatteryInformation information = read();

            Assert.Contains(Defines.OLD_DEVICE_NAME, information.getDeviceNameList());
            Assert.Equal(50, information.getLevel(Defines.OLD_DEVICE_NAME));
            Assert.True(information.isExpired(Defines.OLD_DEVICE_NAME));
        }

        [Fact]
        public void RejectedTokenIsRefreshedAndTheCallMadeAgainWhileNoTokenLeavesThisDeviceAlone() {
            StandIns.Authorize();
            // A record with only a name, enough for it to appear in the list.
            StandIns.PutState("[{\"devicename\":\"tablet\"}]");
            string path = Path.Combine(StandIns.Dir, "token.json");
            Dictionary<string, string> token = Converter.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
            // The server rejects this token with a 401. callAppState must then refresh the token,
            // save it and repeat the read.
            token["access_token"] = "expired";
            File.WriteAllText(path, Converter.Serialize(token));

            Assert.Contains("tablet", read().getDeviceNameList());
            Assert.NotEqual("expired", new GoogleOAuth().getAccessToken());

            // With no token file, the request is sent without authorization and fails. The list
            // then holds only this device.
            File.Delete(path);
            Assert.Equal(new string[] { new SettingControl().DEVICE_NAME }, read().getDeviceNameList());
        }

        [Fact]
        public void SettingsFileKeepsTheIntervalAndNameAndForcesTheDevicesOwnValues() {
            SettingControl settings = new SettingControl();
            settings.INTERVAL = 1800;
            settings.DEVICE_NAME = "phone";
            settings.SERVER_MODE_GOOGLE = false;
            settings.LOW_THRESHOLD = 5;
            Assert.True(settings.writeXML());

            SettingControl read = new SettingControl();
            // The file is removed only after this instance is built, so later tests start without
            // the written settings.
            StandIns.Delete("setting.xml");
            Assert.Equal(1800, read.INTERVAL);
            Assert.Equal("phone", read.DEVICE_NAME);
            // These three values come back differently from what was written: Google mode, the
            // threshold of 20 and a watch list holding only this device's name.
            Assert.True(read.SERVER_MODE_GOOGLE);
            Assert.Equal(20, read.LOW_THRESHOLD);
            Assert.Equal("[\"phone\"]", read.WATCHING_LIST);
        }
    }
}
