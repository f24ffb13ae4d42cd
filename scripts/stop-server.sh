#!/usr/bin/env bash
# Stops the server stand-in and Azurite started by scripts/start-server.sh (by their pid files).
#   --deps-only   stop Azurite only (what start-server.sh --deps-only started)
set -uo pipefail
RUN="$(cd "$(dirname "$0")/.." && pwd)/.tools/run"
NAMES="server azurite"
[ "${1:-}" = "--deps-only" ] && NAMES="azurite"
for name in $NAMES; do
    if [ -f "$RUN/$name.pid" ]; then
        pid="$(cat "$RUN/$name.pid")"
        if kill -0 "$pid" 2>/dev/null; then
            kill "$pid"
            for _ in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
            kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
            echo "stopped $name ($pid)"
        fi
        rm -f "$RUN/$name.pid"
    fi
done
