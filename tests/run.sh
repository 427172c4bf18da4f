#!/usr/bin/env bash
# Builds the library and its tests, runs them headless under a private Xvfb display and prints
# "N passed, N failed" alone on a line. Extra arguments go to `dotnet test` (e.g. --filter Name~Licence).
set -u
cd "$(dirname "$0")/.."
results=$(mktemp -d)
displayfile=$(mktemp)
Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3>"$displayfile" 2>/dev/null &
xvfb=$!
trap 'kill $xvfb 2>/dev/null; rm -rf "$results" "$displayfile"' EXIT
for i in $(seq 50); do [ -s "$displayfile" ] && break; sleep 0.1; done
export DISPLAY=":$(head -n1 "$displayfile")"

dotnet test tests/RenbeTra.SmartFieldPackEditor.Tests --logger "trx;LogFileName=results.trx" \
  --results-directory "$results" "$@"
status=$?

trx="$results/results.trx"
if [ ! -f "$trx" ]; then
  echo "0 passed, 0 failed"
  exit 1
fi
passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -n1 | grep -o '[0-9]*')
failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -n1 | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
