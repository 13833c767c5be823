#!/bin/sh
# Starts the upgrade/server-list stand-in on the port that res/webplayer/config.txt names, runs the Player, stops the server.
# Run from the checkout after `dotnet build`: Player/run.sh [maxFrames]
cd "$(dirname "$0")/.." || exit 1
port=$(sed -n 's#^UPGRADE_URL *= *http://127\.0\.0\.1:\([0-9]*\)/.*#\1#p' res/webplayer/config.txt)
python3 -m http.server --bind 127.0.0.1 "$port" --directory stubs/UpgradeServer >/dev/null 2>&1 &
server=$!
sleep 1
mono Player/bin/Debug/net48/Player.exe res ${1:-900}
rc=$?
kill $server
exit $rc
