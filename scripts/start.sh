#!/usr/bin/env bash
# Starts the program on this machine: blob storage and the server stand-in (scripts/start-server.sh, on 127.0.0.1),
# then the Android app (PribeVio.TESSALink.Mobile.Droid MainActivity) on the console host (stubs/TESSALink.Host). Type "help" in the app's
# console for its commands; the server is stopped again when the app ends. Extra arguments go to the host.
set -uo pipefail
root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
cd "$root"

if [ -f scripts/start-server.sh ]; then
    # Returns once the server answers, leaving it and Azurite running in the background.
    if bash scripts/start-server.sh; then
        trap '[ -f scripts/stop-server.sh ] && bash scripts/stop-server.sh >/dev/null 2>&1' EXIT
    else
        echo "The server did not start: the app starts without it (offline use only)." >&2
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
