#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb, with the maker's host names
# pointed at 127.0.0.1 in a private mount namespace. Needs the servers of .ci/servers.sh.
# Ends with the line "N passed, N failed"; exits non-zero when a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build Programs.sln -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
OUT=$(mktemp -d)
export MONO_IOMAP=all HOME="$OUT/home" MONO_REGISTRY_PATH="$OUT/registry"
mkdir -p "$HOME"
# The runner is ended once it has written its results: threads the programs leave running
# (a folder's sync loop, the named-pipe server) would keep Mono from exiting.
setsid unshare -m bash -c '
  cp /etc/hosts "$0/hosts"
  echo "127.0.0.1 updates.example www.vendor.example www.vendor-updates.example api.example" >> "$0/hosts"
  mount --bind "$0/hosts" /etc/hosts
  xvfb-run -a -s "-screen 0 1280x1024x24" mono "$1" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none -xml "$0/results.xml" "${@:2}"
' "$OUT" "$RUNNER" "$@" &
pid=$!
SECONDS=0
while kill -0 "$pid" 2>/dev/null && [ ! -s "$OUT/results.xml" ] && [ "$SECONDS" -lt 2400 ]; do sleep 2; done
for i in 1 2 3 4 5; do kill -0 "$pid" 2>/dev/null && sleep 1; done
kill -- -"$pid" 2>/dev/null
wait "$pid" 2>/dev/null
attr() { grep -o "<assembly [^>]*" "$OUT/results.xml" 2>/dev/null | grep -o " $1=\"[0-9]*\"" | head -1 | tr -dc 0-9; }
passed=$(attr passed); failed=$(attr failed); errors=$(attr errors)
[ -n "$failed" ] || failed=1
failed=$((failed + ${errors:-0}))
echo "${passed:-0} passed, $failed failed"
[ "$failed" -eq 0 ]
