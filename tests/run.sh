#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb, with the maker's host names
# pointed at 127.0.0.1 in a private mount namespace. Needs the servers of .ci/servers.sh.
# Ends with the line "N passed, N failed"; exits non-zero when a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build Programs.sln -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
OUT=$(mktemp -d)
export MONO_IOMAP=all HOME="$OUT/home"
mkdir -p "$HOME"
unshare -m bash -c '
  cp /etc/hosts "$0/hosts"
  echo "127.0.0.1 updates.example www.vendor.example www.vendor-updates.example api.example" >> "$0/hosts"
  mount --bind "$0/hosts" /etc/hosts
  xvfb-run -a -s "-screen 0 1280x1024x24" mono "$1" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none -xml "$0/results.xml" "${@:2}"
' "$OUT" "$RUNNER" "$@"
rc=$?
passed=$(grep -o 'passed="[0-9]*"' "$OUT/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$OUT/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-1} failed"
[ "$rc" -eq 0 ] && [ "${failed:-1}" -eq 0 ]
