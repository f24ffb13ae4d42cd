#!/usr/bin/env bash
# Builds the solution and runs every test project in it; ends with one "N passed, N failed" line.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build TESSALink.sln -c Release -nologo -v q -clp:ErrorsOnly || exit 1
out=$(mktemp)
dotnet test TESSALink.sln -c Release --no-build -nologo -v q 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
passed=$(grep -oP 'Passed:\s+\K\d+' "$out" | awk '{s+=$1} END {print s+0}')
failed=$(grep -oP 'Failed:\s+\K\d+' "$out" | awk '{s+=$1} END {print s+0}')
rm -f "$out"
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
