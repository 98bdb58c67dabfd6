/*
 * Collects the values the forms share: battery plug states, OAuth and appstate URLs, request
 * parameter names with their fixed values, the update interval choices, and the launcher arguments
 * and file names. Each URL is read from appSettings once, when the class is first used, so a
 * change to the configuration file takes effect only on the next start. Preferences binds its
 * interval combo box to INTERVAL_PROPERTIES, and Form1 writes the launcher files from the shortcut
 * names and arguments.
 */
using System.Configuration;

namespace RemoteBatteryWatcherWM {
    static class Defines {

        /// <summary>
        /// バッテリーマネージャーの設定値
        /// </summary>
        public static class BatteryManager {
            /// <summary>
            /// Integer codes for how the device is plugged in: 0 for none, 1 for AC, 2 for USB.
            /// </summary>
            public const int BATTERY_PLUGGED_NO = 0;
            public const int BATTERY_PLUGGED_AC = 1;
            public const int BATTERY_PLUGGED_USB = 2;
            public static string CONNECTED = "CONNECTED";
        }

        /// <summary>
        /// OAuth2.0認証で使用する各URL
        /// 設定ファイル(appSettings)に同名のキーがあればその値を使う
        /// </summary>
        public static readonly string REQUEST_OAUTH_URL = ConfigurationManager.AppSettings["REQUEST_OAUTH_URL"] ?? "https://accounts.google.com/o/oauth2/auth";
        /// <summary>
        /// The ?? fallback applies only when the key is absent, because AppSettings then returns
        /// null; a key that is present with an empty value is used as it stands.
        /// </summary>
        public static readonly string GET_TOKEN_URL = ConfigurationManager.AppSettings["GET_TOKEN_URL"] ?? "https://accounts.google.com/o/oauth2/token";
        /// <summary>
        /// appstateを操作するAPIのURL
        /// </summary>
        public static readonly string GET_APPSTATE_URL = ConfigurationManager.AppSettings["GET_APPSTATE_URL"] ?? "https://www.googleapis.com/appstate/v1/states/0";

        /// <summary>
        /// OAuth2.0認証で使用する各値
        /// </summary>
        public struct CLIENT_ID {
            /// <summary>
            /// Each struct here holds two constants: key is the request parameter name and value is
            /// the fixed value sent with it.
            /// </summary>
            public const string key = "client_id";
            public const string value = "YOUR_CLIENT_ID";
        }
        public struct CLIENT_SECRET {
            public const string key = "client_secret";
            public const string value = "YOUR_CLIENT_SECRET";
        }
        public struct OAUTH_SCOPE {
            public const string key = "scope";
            public const string value = "https://www.googleapis.com/auth/appstate";
        }
        public struct REDIRECT_URI {
            public const string key = "redirect_uri";
            /// <summary>
            /// This redirect value asks the authorization page to show the code to the user, who
            /// then pastes it into the code box on the Preferences form.
            /// </summary>
            public const string value = "urn:ietf:wg:oauth:2.0:oob";
        }
        public struct RESPONSE_TYPE {
            public const string key = "response_type";
            public const string value = "code";
        }
        public struct GRANT_TYPE {
            public const string key = "grant_type";
            public const string value = "authorization_code";
        }
        public struct ACCESS_TOKEN {
            public const string key = "access_token";
            public const string value = "";
        }
        public struct REFRESH_TOKEN {
            public const string key = "refresh_token";
            public const string value = "";
        }

        /// <summary>
        /// appstateに保存、あるいはそこから取得するバッテリー情報を格納するパラメータ名称
        /// </summary>
        public struct PUT_APPSTATE_KIND {
            /// <summary>
            /// These keys name the fields of the body that updates the stored appstate.
            /// </summary>
            public const string key = "kind";
            public const string value = "appstate#updateRequest";
        }
        public struct PUT_APPSTATE_CURRENT_STATE_VERSION {
            public const string key = "currentStateVersion";
            public const string value = "";
        }
        public struct PUT_APPSTATE_DATA {
            public const string key = "data";
            public const string value = "";
        }

        /// <summary>
        /// タイマー周期選択のコンボボックス用リスト表示定義
        /// </summary>
        public static string[,] INTERVAL_PROPERTIES = new string[6, 2] { 
            { "60", "1 min" },
            { "180", "3 min" },
            { "300", "5 min" },
            { "600", "10 min" },
            { "1800", "30 min" },
            { "3600", "60 min" } 
        };

        /// <summary>
        /// 旧パネルで使っていたプロジェクトとの通信用
        /// </summary>
        public const string OLD_DEVICE_NAME = "Leagcy Watcher";
        /// <summary>
        /// OLD_INTERVAL matches the shortest INTERVAL_PROPERTIES entry, 60 seconds shown as "1
        /// min".
        /// </summary>
        public const int OLD_INTERVAL = 60;

        /// <summary>
        /// Form1.CreateShortCut writes ARG_AUTO_LAUNCH into SHORTCUT_START and ARG_CANCEL_LAUNCH
        /// into SHORTCUT_STOP.
        /// </summary>
        public static string ARG_AUTO_LAUNCH = "-autolaunch";
        public static string ARG_CANCEL_LAUNCH = "-cancellaunch";

        /// <summary>
        /// These are bare file names, placed in the directory that holds the executable.
        /// </summary>
        public static string SHORTCUT_START = "ServiceStart.lnk";
        public static string SHORTCUT_STOP = "ServiceStop.lnk";



    }

}
