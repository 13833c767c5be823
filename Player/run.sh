#!/bin/sh
# Starts the upgrade/server-list stand-in on the port that res/webplayer/config.txt names, runs the Player, stops the server.
# Run from the checkout after `dotnet build`: [UPGRADE=newer] Player/run.sh [maxFrames]
# UPGRADE names a folder of stubs/UpgradeServer whose upgrade.json the run's config.txt reads instead of the default one.
cd "$(dirname "$0")/.." || exit 1
port=$(sed -n 's#^UPGRADE_URL *= *http://127\.0\.0\.1:\([0-9]*\)/.*#\1#p' res/webplayer/config.txt)
python3 -m http.server --bind 127.0.0.1 "$port" --directory stubs/UpgradeServer >/dev/null 2>&1 &
server=$!
res=res
if [ -n "$UPGRADE" ]; then
    res=$(mktemp -d)/res
    cp -r res "$res"
    sed -i "s#/upgrade.json#/$UPGRADE/upgrade.json#" "$res/webplayer/config.txt"
fi
sleep 1
mono Player/bin/Debug/net48/Player.exe "$res" ${1:-900}
rc=$?
kill $server
[ "$res" = res ] || rm -rf "$(dirname "$res")"
exit $rc
