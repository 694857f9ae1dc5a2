#!/usr/bin/env bash
# Starts AlsaVia under Xvfb (with a system tray) against the stand-ins, on this machine only:
# in a network namespace of its own, joined to the iPads' network of stubs/ipad-network.sh as
# 10.213.7.3 (made first if missing), and a mount namespace whose /etc/hosts points the forms
# server and relay names at 127.0.0.1. A local CA, trusted by Mono through cert-sync, signs the
# HTTPS and WSS certificates. Needs root (unshare), mono, xvfb, trayer, openssl, xxd, iproute2,
# python3-websockets; WAIT needs imagemagick and xdotool. A screenshot of the screen is written
# to $SCREENSHOT after $WAIT seconds; then answers the warning with Return and writes a second
# one, <name>-settings.png; with WAIT unset the program keeps running until Exit is chosen from
# the tray menu.
#   bash stubs/start-alsavia.sh [patient file]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=${ALSAVIA_RUN:-/tmp/alsavia-run}
mkdir -p "$run"

if [ -z "${ALSAVIA_IN_NAMESPACE:-}" ]; then
  dotnet build "$root/AlsaVia.sln" -v q -nologo >/dev/null
  # Local CA and the two server certificates. Each CA has a name of its own: Mono's store files
  # a CA under a hash of its name, and cert-sync drops a CA whose name an earlier one had.
  if [ ! -f "$run/ca.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=AlsaVia stand-ins CA $(openssl rand -hex 4)" -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=stand-ins" -keyout "$run/server.key" -out "$run/server.csr" 2>/dev/null
    printf 'subjectAltName=DNS:forms.forms-server.example,DNS:relay2.production.example\n' > "$run/san.ext"
    openssl x509 -req -in "$run/server.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial -days 30 -extfile "$run/san.ext" -out "$run/server.crt" 2>/dev/null
  fi
  cert-sync --user "$run/ca.crt" >/dev/null
  ip -n alsavia-ipad link show ipad-lan >/dev/null 2>&1 || bash "$root/stubs/ipad-network.sh"
  exec env ALSAVIA_IN_NAMESPACE=1 unshare --mount --net -- bash "$0" "$@"
fi

ip link set lo up
# AlsaVia's end of the iPads' network, where the legacy RPC announces it; gone with the namespace.
ip link add alsavia-app type veth peer name alsavia-app-lan netns alsavia-ipad
ip -n alsavia-ipad link set alsavia-app-lan master ipad-lan up
ip addr add 10.213.7.3/24 dev alsavia-app
ip link set alsavia-app up
printf '127.0.0.1 localhost %s\n127.0.0.1 forms.forms-server.example relay2.production.example\n' "$(hostname)" > "$run/hosts"
mount --bind "$run/hosts" /etc/hosts

# The practice's account, stored as the Account page stores it (the password through
# StringEncryptor's AES), unless the user already has settings.
settings="${XDG_CONFIG_HOME:-$HOME/.config}/Alnevex/AlsaVia/settings.json"
if [ ! -f "$settings" ]; then
  mkdir -p "$(dirname "$settings")"
  key=$(printf '%s' VelnoRa.Common.Security.StringEncryptor | openssl dgst -sha256 -hex | sed 's/.* //')
  iv=$(openssl rand -hex 16)
  password=$( (printf '%s' "$iv" | xxd -r -p; printf '%s' "${ALSAVIA_PASSWORD:-secret}" | openssl enc -aes-256-cbc -K "$key" -iv "$iv") | base64 -w0)
  printf '{ "LicenceSettings": { "EMail": "%s", "Password": "%s" } }\n' "${ALSAVIA_EMAIL:-desk@practice.example}" "$password" > "$settings"
fi

out="$root/AlsaVia.Server.Program/bin/Debug/net48"
mkdir -p "$out/AutoFormFiller"
cp "$root"/stubs/FormFiller/bin/Debug/net48/* "$out/AutoFormFiller/"
export MONO_IOMAP=all AFF_DATA="$run/practice.json"

python3 "$root/stubs/forms-server/forms_server.py" --port 443 --data "$run/forms-server" --cert "$run/server.crt" --key "$run/server.key" > "$run/forms-server.log" 2>&1 &
/usr/bin/python3 "$root/stubs/relay-server/relay_server.py" --port 9001 --cert "$run/server.crt" --key "$run/server.key" > "$run/relay-wss.log" 2>&1 &
/usr/bin/python3 "$root/stubs/relay-server/relay_server.py" --port 9000 > "$run/relay-ws.log" 2>&1 &

export DISPLAY=:${XDISPLAY:-77}
Xvfb "$DISPLAY" -screen 0 1280x800x24 >/dev/null 2>&1 &
sleep 1
trayer --edge top --align left --widthtype pixel --width 120 --heighttype pixel --height 28 >/dev/null 2>&1 &
sleep 1
mono "$out/AlsaVia.exe" "$@" > "$run/alsavia.out" 2>&1 &
app=$!
if [ -n "${WAIT:-}" ]; then
  sleep "$WAIT"
  shot=${SCREENSHOT:-$run/screen.png}
  import -window root "$shot"
  # Answers the licence warning; the settings window it opens is the second screenshot.
  xdotool key Return
  sleep 5
  import -window root "${shot%.png}-settings.png"
  kill $app 2>/dev/null || true
else
  wait $app || true
fi
kill $(jobs -p) 2>/dev/null || true
