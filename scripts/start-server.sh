#!/usr/bin/env bash
# Starts what the app talks to, on 127.0.0.1: Azurite (blob storage, port 10000) and the server
# stand-in (stubs/TESSALink.Server: sign-in, Web API, sync hub and pull, HTTPS on port 5443).
# Makes the server's self-signed certificate on first use and adds it to the system's trusted CAs.
#   --deps-only   certificate and Azurite only (what the server tests need)
#   --reset       start from the seed again (drops the server's data and the blobs)
#   --no-build    use the server as last built
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
TOOLS="$ROOT/.tools"
RUN="$TOOLS/run"
CERT_DIR="$TOOLS/cert"
DOMAIN="${TESSALINK_SERVER_DOMAIN:-127.0.0.1:5443}"
PORT="${DOMAIN##*:}"
DEPS_ONLY=0; RESET=0; BUILD=1
for arg in "$@"; do
    case "$arg" in
        --deps-only) DEPS_ONLY=1 ;;
        --reset) RESET=1 ;;
        --no-build) BUILD=0 ;;
        *) echo "unknown option $arg" >&2; exit 2 ;;
    esac
done
mkdir -p "$RUN" "$CERT_DIR"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
running() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }

# 1. Certificate for 127.0.0.1 / localhost, trusted system-wide (no validation bypass in the app).
if [ ! -f "$CERT_DIR/server.crt" ] || [ ! -f "$CERT_DIR/server.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -sha256 \
        -keyout "$CERT_DIR/server.key" -out "$CERT_DIR/server.crt" -subj "/CN=TESSALink local server" \
        -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
fi
# Named after the certificate, so checkouts side by side on one machine each keep theirs trusted.
TRUSTED=/usr/local/share/ca-certificates/tessalink-local-server-$(sha256sum "$CERT_DIR/server.crt" | cut -c1-16).crt
if ! cmp -s "$CERT_DIR/server.crt" "$TRUSTED" 2>/dev/null; then
    if [ -w /usr/local/share/ca-certificates ] && command -v update-ca-certificates >/dev/null; then
        cp "$CERT_DIR/server.crt" "$TRUSTED"
        update-ca-certificates >/dev/null 2>&1
    else
        echo "note: cannot add the certificate to the system store; export SSL_CERT_FILE with $CERT_DIR/server.crt appended to your CA bundle" >&2
    fi
fi

# 2. Azurite (blob service only).
if [ "$RESET" = 1 ]; then
    "$ROOT/scripts/stop-server.sh" >/dev/null 2>&1 || true
    rm -rf "$TOOLS/server-data" "$TOOLS/azurite"
fi
if ! listening 10000; then
    [ -x "$TOOLS/node_modules/.bin/azurite-blob" ] || bash "$ROOT/scripts/install.sh"
    mkdir -p "$TOOLS/azurite"
    nohup "$TOOLS/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 \
        --location "$TOOLS/azurite" --skipApiVersionCheck --loose --silent \
        >"$RUN/azurite.log" 2>&1 &
    echo $! >"$RUN/azurite.pid"
    for _ in $(seq 1 60); do listening 10000 && break; sleep 0.5; done
    listening 10000 || { echo "Azurite did not start (see $RUN/azurite.log)" >&2; exit 1; }
fi
echo "blob storage: http://127.0.0.1:10000/devstoreaccount1 (UseDevelopmentStorage=true)"
[ "$DEPS_ONLY" = 1 ] && exit 0

# 3. The server stand-in.
if running server; then
    echo "server already running (pid $(cat "$RUN/server.pid"))"
else
    PROJECT="$ROOT/stubs/TESSALink.Server/TESSALink.Server.csproj"
    OUT="$TOOLS/server-bin"
    if [ "$BUILD" = 1 ] || [ ! -f "$OUT/TESSALink.Server.dll" ]; then
        dotnet build "$PROJECT" -c Release -nologo -v q -clp:ErrorsOnly -o "$OUT" >/dev/null
    fi
    nohup dotnet "$OUT/TESSALink.Server.dll" --domain="$DOMAIN" --cert="$CERT_DIR/server.crt" --key="$CERT_DIR/server.key" \
        --data="$TOOLS/server-data" --seed="$ROOT/stubs/TESSALink.Server/seed.json" >"$RUN/server.log" 2>&1 &
    echo $! >"$RUN/server.pid"
fi
for _ in $(seq 1 120); do
    curl -sf --cacert "$CERT_DIR/server.crt" "https://$DOMAIN/.well-known/openid-configuration" >/dev/null 2>&1 && break
    running server || { echo "server stopped (see $RUN/server.log)" >&2; tail -20 "$RUN/server.log" >&2; exit 1; }
    sleep 0.5
done
curl -sf --cacert "$CERT_DIR/server.crt" "https://$DOMAIN/.well-known/openid-configuration" >/dev/null || { echo "server not answering (see $RUN/server.log)" >&2; exit 1; }
cat <<INFO
sign-in domain: $DOMAIN   (https://$DOMAIN/oauth/token, /userinfo, /.well-known/openid-configuration)
web api:        https://$DOMAIN/api
sync hub:       https://$DOMAIN/synchronizationHub
sync pull:      https://$DOMAIN/api/certsync/
logs:           $RUN/server.log, $RUN/azurite.log
INFO
