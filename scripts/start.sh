#!/usr/bin/env bash
# Starts the program on this machine: the server stand-in and blob storage (scripts/start-server.sh, when
# present), then the Android app (029 MainActivity) on the console host (stubs/TESSALink.Host).
# Type "help" in the app's console for its commands. Extra arguments go to the host.
set -uo pipefail
root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
cd "$root"

settings="029_PribeVioTESSALinkMobileDroid/Assets/appsettings.json"
# The sign-in domain (host:port) the app is configured with: the server must answer there.
domain=$(grep -oP '"domain"\s*:\s*"\K[^"]+' "$settings" | head -n1)

server_pid=""
stop_server() {
    if [ -f scripts/stop-server.sh ]; then
        bash scripts/stop-server.sh >/dev/null 2>&1 || true
    fi
    if [ -n "$server_pid" ] && kill -0 "$server_pid" 2>/dev/null; then
        kill -- "-$server_pid" 2>/dev/null || kill "$server_pid" 2>/dev/null || true
    fi
}

if [ -f scripts/start-server.sh ]; then
    # Started in its own process group, so it is stopped with the app whether it stays in the foreground or not.
    set -m
    bash scripts/start-server.sh > "${TMPDIR:-/tmp}/tessalink-server.log" 2>&1 &
    server_pid=$!
    set +m
    trap stop_server EXIT
    echo "Waiting for the server at https://$domain (log: ${TMPDIR:-/tmp}/tessalink-server.log) ..."
    for _ in $(seq 1 120); do
        if curl -ks --max-time 2 -o /dev/null "https://$domain/.well-known/openid-configuration"; then
            break
        fi
        sleep 1
    done
    if ! curl -ks --max-time 2 -o /dev/null "https://$domain/.well-known/openid-configuration"; then
        echo "The server did not answer at https://$domain; the app starts anyway (offline use only)." >&2
    fi
    # Settings the server leaves for its clients (e.g. where its certificate is trusted), when it writes any.
    if [ -f scripts/.server-env ]; then
        set -a; . scripts/.server-env; set +a
    fi
else
    echo "scripts/start-server.sh not found: the app starts without its server (offline use only)." >&2
fi

# The device this app runs on: on the network that reaches the 127.0.0.1 server (a machine without a gateway would
# otherwise read as offline), with the RFID reader paired under a model name the app's reader list accepts.
export XAMARIN_ESSENTIALS_NETWORK="${XAMARIN_ESSENTIALS_NETWORK:-Internet}"
export ANDROID_BLUETOOTH_PAIRED="${ANDROID_BLUETOOTH_PAIRED:-1128 Console RFID reader=00:00:00:00:00:01}"

dotnet build stubs/TESSALink.Host/TESSALink.Host.csproj -nologo -v q -clp:ErrorsOnly || exit 1
dotnet run --no-build --project stubs/TESSALink.Host -- "$@"
