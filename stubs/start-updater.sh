#!/usr/bin/env bash
# Runs the VelnoRa Updater service with mono-service against the update server stand-in, on this
# machine only: in a network and mount namespace where updates.product.example is 127.0.0.1.
# The update server is Python's http.server on port 881 serving $run/www, which holds
# release/RTMPy3/latest_version.txt ($LATEST, default 1.1.0) and the setup stand-in under the name
# the updater asks for. "VelnoRa Suite" is recorded as installed at $INSTALLED (default 1.0.0)
# unless INSTALLED is empty. The service checks after its initial delay of 30 s; the script stops
# it after $WAIT seconds (default 45) and shows its log. Needs root.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${UPDATER_RUN:-/tmp/updater-run}
if [ -z "${UPDATER_IN_NAMESPACE:-}" ]; then
  dotnet build "$root/AlsaVia.sln" -v q -nologo >/dev/null
  exec env UPDATER_IN_NAMESPACE=1 unshare --mount --net -- bash "$0" "$@"
fi
ip link set lo up
mkdir -p "$run/www/release/RTMPy3"
printf '127.0.0.1 localhost updates.product.example\n' > "$run/hosts"
mount --bind "$run/hosts" /etc/hosts
latest=${LATEST:-1.1.0}
printf '%s\n' "$latest" > "$run/www/release/RTMPy3/latest_version.txt"
cp "$root/stubs/ProductSetup/bin/Debug/net48/VelnoRa.Setup.exe" "$run/www/release/RTMPy3/VelnoRa.Setup.x64.$latest.exe"
uninstall="/etc/mono/registry/LocalMachine/software/wow6432node/microsoft/windows/currentversion/uninstall/velnora suite"
if [ -n "${INSTALLED-1.0.0}" ]; then
  mkdir -p "$uninstall"
  printf '<values><value name="DisplayName" type="string">VelnoRa Suite</value><value name="DisplayVersion" type="string">%s</value></values>' "${INSTALLED:-1.0.0}" > "$uninstall/values.xml"
fi
if [ -z "${SERVER_DOWN:-}" ]; then
  python3 -m http.server 881 --bind 127.0.0.1 --directory "$run/www" > "$run/update-server.log" 2>&1 &
fi
updates="$root/AlsaVia.Server.Program/bin/Debug/net48/Updates"
rm -f "$run/updater.lock"
mono-service -l:"$run/updater.lock" -d:"$updates" "$updates/VelnoRa.Updater.exe"
sleep "${WAIT:-45}"
kill "$(cat "$run/updater.lock")" 2>/dev/null || true
sleep 1
kill $(jobs -p) 2>/dev/null || true
cat "$updates/Logs/VelnoRaUpdater.log"
