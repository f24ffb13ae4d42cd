#!/usr/bin/env bash
# Builds the solution and runs every test project in it; ends with one "N passed, N failed" line.
# The server tests (tests/TESSALink.Server.Tests) need blob storage and the server certificate:
# scripts/start-server.sh --deps-only starts Azurite and trusts the certificate first, and what it
# started is stopped again afterwards, also when the build or a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
started_blob=0
listening 10000 || started_blob=1
if ! bash scripts/start-server.sh --deps-only; then
    echo "blob storage did not start; the server tests will fail" >&2
fi
cleanup() { [ "$started_blob" = 1 ] && bash scripts/stop-server.sh --deps-only >/dev/null 2>&1; }
trap cleanup EXIT
dotnet build TESSALink.sln -c Release -nologo -v q -clp:ErrorsOnly || exit 1
out=$(mktemp)
dotnet test TESSALink.sln -c Release --no-build -nologo -v q 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
passed=$(grep -oP 'Passed:\s+\K\d+' "$out" | awk '{s+=$1} END {print s+0}')
failed=$(grep -oP 'Failed:\s+\K\d+' "$out" | awk '{s+=$1} END {print s+0}')
rm -f "$out"
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
