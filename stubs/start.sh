#!/bin/bash
# Starts RemoteBatteryWatcherWM on this machine against the stand-ins in stubs/: the Google
# stand-in server on 127.0.0.1 (left running for later runs), google.config beside the executable
# pointing the program at it, a battery folder for the coredll stand-in, MONO_IOMAP=all, under Xvfb
# unless DISPLAY is set.
# Arguments go to the program (-autolaunch, -cancellaunch).
# Environment: GOOGLE_STUB_PORT (8089), BATTERY_LEVEL (75), AC_ONLINE (0), COREDLL_POWER_SUPPLY.
set -e
cd "$(dirname "$0")/.."
PORT=${GOOGLE_STUB_PORT:-8089}
BIN=src/bin/Debug/net48
dotnet build -nologo -v q src/RemoteBatteryWatcherWM.csproj > /dev/null
if ! curl -s -o /dev/null "http://127.0.0.1:$PORT/"; then
    python3 stubs/google/google_stub.py "$PORT" > "$BIN/google_stub.log" 2>&1 &
    sleep 1
fi
cat > "$BIN/google.config" <<CONFIG
<appSettings>
  <add key="REQUEST_OAUTH_URL" value="http://127.0.0.1:$PORT/o/oauth2/auth" />
  <add key="GET_TOKEN_URL" value="http://127.0.0.1:$PORT/o/oauth2/token" />
  <add key="GET_APPSTATE_URL" value="http://127.0.0.1:$PORT/appstate/v1/states/0" />
</appSettings>
CONFIG
if [ -z "$COREDLL_POWER_SUPPLY" ]; then
    export COREDLL_POWER_SUPPLY=$PWD/$BIN/power_supply
    mkdir -p "$COREDLL_POWER_SUPPLY/BAT0" "$COREDLL_POWER_SUPPLY/AC"
    echo Battery > "$COREDLL_POWER_SUPPLY/BAT0/type"
    echo "${BATTERY_LEVEL:-75}" > "$COREDLL_POWER_SUPPLY/BAT0/capacity"
    echo Mains > "$COREDLL_POWER_SUPPLY/AC/type"
    echo "${AC_ONLINE:-0}" > "$COREDLL_POWER_SUPPLY/AC/online"
fi
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then
    exec mono "$BIN/RemoteBatteryWatcherWM.exe" "$@"
fi
exec xvfb-run -a -s "-screen 0 800x600x24" mono "$BIN/RemoteBatteryWatcherWM.exe" "$@"
