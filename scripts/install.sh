#!/usr/bin/env bash
# Installs what the build and tests need beyond the .NET SDK: Azurite (blob storage for the server
# stand-in and the sync tests) from the npm registry into .tools/ (git-ignored), and openssl for
# the server's certificate.
set -euo pipefail
cd "$(dirname "$0")/.."
AZURITE_VERSION=3.37.0

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
    if command -v apt-get >/dev/null; then
        apt-get update -qq && apt-get install -y -qq openssl ca-certificates >/dev/null
    fi
fi

if ! command -v npm >/dev/null; then
    if command -v apt-get >/dev/null; then
        apt-get update -qq && apt-get install -y -qq nodejs npm >/dev/null
    fi
fi

if [ ! -x .tools/node_modules/.bin/azurite-blob ] || ! grep -q "\"version\": \"$AZURITE_VERSION\"" .tools/node_modules/azurite/package.json 2>/dev/null; then
    mkdir -p .tools
    npm install --prefix .tools --no-audit --no-fund --loglevel=error "azurite@$AZURITE_VERSION"
fi
echo "install: azurite $AZURITE_VERSION in .tools/"
