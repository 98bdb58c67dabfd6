#!/usr/bin/env python3
"""Stand-in for Google's servers that RemoteBatteryWatcherWM calls: OAuth 2.0 on
accounts.google.com (the out-of-band code page, the token and its refresh) and the App State API v1
(state key 0), which is no longer served. One user, its state in memory while it runs.

Usage: python3 google_stub.py PORT [TOKEN_LIFETIME_SECONDS]   (serves on 127.0.0.1; lifetime 3600)
"""
import json
import secrets
import sys
import time
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

LIFETIME = int(sys.argv[2]) if len(sys.argv) > 2 else 3600
codes = {}            # authorization code -> client_id, until it is used
refresh_tokens = set()
access_tokens = {}    # access token -> time it expires
state = {"version": 0, "data": None}


def new_access_token():
    token = "ya29." + secrets.token_urlsafe(24)
    access_tokens[token] = time.time() + LIFETIME
    return token


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json"):
        data = (json.dumps(body) if content_type == "application/json" else body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        token = auth[len("Bearer "):] if auth.startswith("Bearer ") else None
        if access_tokens.get(token, 0) > time.time():
            return True
        self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
        return False

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/o/oauth2/auth":
            if not query.get("client_id") or query.get("response_type") != "code":
                return self.answer(400, "<html><body>Error: invalid_request</body></html>", "text/html")
            code = "4/" + secrets.token_urlsafe(16)
            codes[code] = query["client_id"]
            return self.answer(200, "<html><head><title>Success code=%s</title></head><body>"
                               "<p>Please copy this code, switch to your application and paste it there:</p>"
                               "<textarea id=\"code\" readonly>%s</textarea></body></html>" % (code, code),
                               "text/html")
        if url.path == "/appstate/v1/states/0":
            if not self.authorized():
                return
            if state["data"] is None:
                return self.answer(404, {"error": {"code": 404, "message": "Not Found"}})
            return self.answer(200, {"kind": "appstate#getResponse", "stateKey": 0,
                                     "currentStateVersion": str(state["version"]), "data": state["data"]})
        self.answer(404, {"error": "not_found"})

    def do_POST(self):
        if urlsplit(self.path).path != "/o/oauth2/token":
            return self.answer(404, {"error": "not_found"})
        form = {k: v[0] for k, v in parse_qs(self.body()).items()}
        grant = form.get("grant_type")
        if grant == "authorization_code" and form.get("code") in codes \
                and codes[form["code"]] == form.get("client_id"):
            del codes[form["code"]]
            refresh = "1/" + secrets.token_urlsafe(24)
            refresh_tokens.add(refresh)
            return self.answer(200, {"access_token": new_access_token(), "refresh_token": refresh,
                                     "expires_in": LIFETIME, "token_type": "Bearer"})
        if grant == "refresh_token" and form.get("refresh_token") in refresh_tokens:
            return self.answer(200, {"access_token": new_access_token(), "expires_in": LIFETIME,
                                     "token_type": "Bearer"})
        self.answer(400, {"error": "invalid_grant"})

    def do_PUT(self):
        url = urlsplit(self.path)
        if url.path != "/appstate/v1/states/0":
            return self.answer(404, {"error": "not_found"})
        if not self.authorized():
            return
        version = parse_qs(url.query).get("currentStateVersion", [None])[0]
        try:
            data = json.loads(self.body())["data"]
        except (ValueError, KeyError, TypeError):
            return self.answer(400, {"error": {"code": 400, "message": "Invalid request"}})
        if version is not None and version != str(state["version"]):
            return self.answer(409, {"error": {"code": 409, "message": "Conflict: stale version"}})
        state["version"] += 1
        state["data"] = data
        self.answer(200, {"kind": "appstate#writeResult", "stateKey": 0,
                          "currentStateVersion": str(state["version"])})


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
