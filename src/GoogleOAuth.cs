/*
 * Runs the OAuth2 authorization-code flow against the URLs in Defines and keeps the tokens in a
 * JSON file next to the assembly. OpenRequestOAuthURL opens the consent page. The code the user
 * pastes goes to createToken, which, like refreshToken, posts a form through requestToken.
 * requestToken merges the answer into the saved file and reports success as a bool. getAccessToken
 * rereads the file on every call, so instances hold no state of their own. httpRequest is the HTTP
 * helper that BatteryInformation also uses with a bearer token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using CodeBetter.Json;

namespace RemoteBatteryWatcherWM {
    /// <summary>
    /// GoogleのOAuth2.0認証を扱うクラス
    /// 取得したトークンは実行ファイルのディレクトリのファイルに保存する
    /// </summary>
    class GoogleOAuth {

        /// <summary>
        /// ウェブブラウザを起動して、認証ページを開く
        /// </summary>
        /// <returns>ブラウザを起動できたらtrue</returns>
        public bool OpenRequestOAuthURL() {
            // Builds four key/value pairs with each value URL-escaped. For example, a redirect
            // value "urn:ietf:wg:oauth:2.0:oob" becomes "urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob".
            string url = Defines.REQUEST_OAUTH_URL + "?" + makeQuery(
                Defines.CLIENT_ID.key, Defines.CLIENT_ID.value,
                Defines.REDIRECT_URI.key, Defines.REDIRECT_URI.value,
                Defines.OAUTH_SCOPE.key, Defines.OAUTH_SCOPE.value,
                Defines.RESPONSE_TYPE.key, Defines.RESPONSE_TYPE.value);
            // Logged before the launch, so the address is recorded even when starting the browser
            // fails.
            log.Info("OpenRequestOAuthURL: " + url);
            try {
                // Monoでは Process.Start(url) が失敗するので、xdg-open に開かせる
                Process.Start("xdg-open", url);
                // True only means that xdg-open was started, not that a page was shown.
                return true;
            }
            catch (Exception exc) {
                log.Error(string.Format("Exception : {0}", exc.Message));
                return false;
            }
        }

        /// <summary>
        /// 認証ページで得たCODEをトークンに交換して保存する
        /// </summary>
        /// <param name="code"></param>
        /// <returns>トークンを保存できたらtrue</returns>
        public bool createToken(string code) {
            return requestToken(makeQuery(
                "code", code,
                Defines.CLIENT_ID.key, Defines.CLIENT_ID.value,
                Defines.CLIENT_SECRET.key, Defines.CLIENT_SECRET.value,
                Defines.REDIRECT_URI.key, Defines.REDIRECT_URI.value,
                Defines.GRANT_TYPE.key, Defines.GRANT_TYPE.value));
        }

        /// <summary>
        /// 保存したリフレッシュトークンで新しいアクセストークンを取得して保存する
        /// </summary>
        /// <returns>保存できたらtrue</returns>
        public bool refreshToken() {
            string refresh;
            // Without a saved refresh token this returns false and makes no network call.
            if (!readToken().TryGetValue(Defines.REFRESH_TOKEN.key, out refresh)) {
                return false;
            }
            return requestToken(makeQuery(
                Defines.REFRESH_TOKEN.key, refresh,
                Defines.CLIENT_ID.key, Defines.CLIENT_ID.value,
                Defines.CLIENT_SECRET.key, Defines.CLIENT_SECRET.value,
                Defines.GRANT_TYPE.key, "refresh_token"));
        }

        /// <summary>
        /// アクセストークンが保存されているか
        /// </summary>
        public bool isTokenAvailable() {
            return getAccessToken() != null;
        }

        /// <summary>
        /// 保存したアクセストークン。無ければnull
        /// </summary>
        public string getAccessToken() {
            string token;
            readToken().TryGetValue(Defines.ACCESS_TOKEN.key, out token);
            // An empty saved value is treated the same as a missing one.
            return string.IsNullOrEmpty(token) ? null : token;
        }

        /// <summary>
        /// トークンURLにフォームをPOSTし、応答のトークンを保存する
        /// 応答にリフレッシュトークンが無ければ、保存済みのものを残す
        /// </summary>
        private bool requestToken(string form) {
            try {
                Dictionary<string, string> answer = Converter.Deserialize<Dictionary<string, string>>(
                    httpRequest("POST", Defines.GET_TOKEN_URL, "application/x-www-form-urlencoded", form, null));
                string accessToken;
                // An answer with no access token leaves the saved file untouched. That is how a
                // reused code keeps the earlier token.
                if (!answer.TryGetValue(Defines.ACCESS_TOKEN.key, out accessToken) || string.IsNullOrEmpty(accessToken)) {
                    log.Error("requestToken: no access token in the answer");
                    return false;
                }
                // Starts from the saved tokens, so any other keys in the file survive the rewrite.
                Dictionary<string, string> saved = readToken();
                saved[Defines.ACCESS_TOKEN.key] = accessToken;
                if (answer.ContainsKey(Defines.REFRESH_TOKEN.key)) {
                    saved[Defines.REFRESH_TOKEN.key] = answer[Defines.REFRESH_TOKEN.key];
                }
                // false means the file is overwritten, not appended to.
                StreamWriter writer = new StreamWriter(getTokenFilePath(), false);
                writer.Write(Converter.Serialize(saved));
                writer.Close();
                log.Info("requestToken: token saved");
                return true;
            }
            catch (Exception exc) {
                // HTTP errors, unparsable answers and write failures all end up here as false.
                log.Error(string.Format("Exception : {0}", exc.Message));
                return false;
            }
        }

        /// <summary>
        /// 保存したトークン。ファイルが無ければ空
        /// </summary>
        private Dictionary<string, string> readToken() {
            // With no file, callers see no tokens, and getAccessToken returns null.
            if (!File.Exists(getTokenFilePath())) {
                return new Dictionary<string, string>();
            }
            StreamReader reader = new StreamReader(getTokenFilePath());
            string json = reader.ReadToEnd();
            reader.Close();
            return Converter.Deserialize<Dictionary<string, string>>(json);
        }

        private string getTokenFilePath() {
            // The file name comes from resources and is joined to the assembly directory with a
            // backslash.
            return new Common().GetAssemblyDirectory() + "\\" + Properties.Resources.TOKEN_SAVE_FILE_NAME;
        }

        /// <summary>
        /// キーと値を交互に並べたものをURLエンコードしたクエリにする
        /// </summary>
        private static string makeQuery(params string[] keyValues) {
            StringBuilder query = new StringBuilder();
            // Takes the arguments as pairs, escaping values but not keys, so makeQuery("a", "x y")
            // gives "a=x%20y". An odd count throws IndexOutOfRangeException on the last key.
            for (int i = 0; i < keyValues.Length; i += 2) {
                if (i > 0) {
                    query.Append("&");
                }
                query.Append(keyValues[i]).Append("=").Append(Uri.EscapeDataString(keyValues[i + 1]));
            }
            return query.ToString();
        }

        /// <summary>
        /// HTTP通信して応答の本文を返す。200番台以外はWebException(応答は閉じてある)になる
        /// </summary>
        /// <param name="accessToken">nullでなければAuthorizationヘッダに付ける</param>
        internal static string httpRequest(string method, string url, string contentType, string body, string accessToken) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (accessToken != null) {
                request.Headers.Add("Authorization", "Bearer " + accessToken);
            }
            // With no body, no content type or length is set, which suits GET.
            if (body != null) {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentType = contentType;
                // The length is the UTF-8 byte count, which differs from the character count for
                // non-ASCII text.
                request.ContentLength = data.Length;
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            HttpWebResponse response;
            try {
                // HttpWebRequest throws WebException for non-2xx statuses, and that exception
                // carries the error response.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exc) {
                // エラーの応答も閉じて接続を返す。StatusCodeは閉じた後も読める
                if (exc.Response != null) {
                    exc.Response.Close();
                }
                // The rethrown exception keeps its Response, so callAppState can still check for a
                // 401.
                throw;
            }
            // The body is decoded as UTF-8 whatever charset the response declares.
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string text = reader.ReadToEnd();
            reader.Close();
            response.Close();
            return text;
        }
    }
}
