#!/usr/bin/env bash
# Starts one of the programs here, with what it needs: the servers of .ci/servers.sh on 127.0.0.1,
# the maker's host names pointed at 127.0.0.1 (private mount namespace), Xvfb when no display is set.
#   bash start.sh mitevex [ARGS]   runs MiteVex.exe in the folder $RUN_DIR (default /tmp/mitevex-run)
#   bash start.sh gardelin [ARGS]  runs GardeLin.exe (/O options, /R register, URL opens one file)
set -eu
cd "$(dirname "$0")"
prog=$1; shift
case "$prog" in
  mitevex) proj=MiteVex/MiteVex.csproj;;
  gardelin) proj=GardeLin/GardeLin.csproj;;
  *) echo "usage: bash start.sh mitevex|gardelin [ARGS]"; exit 2;;
esac
dotnet build "$proj" -v q -nologo > /tmp/start-build.log || { cat /tmp/start-build.log; exit 1; }
bash .ci/servers.sh
case "$prog" in
  mitevex) dir=${RUN_DIR:-/tmp/mitevex-run}; mkdir -p "$dir"; cp -n MiteVex/bin/Debug/net48/* "$dir/"; exe=$dir/MiteVex.exe;;
  gardelin) dir=$PWD/GardeLin/bin/Debug/net48; exe=$dir/GardeLin.exe;;
esac
x=""; [ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
export MONO_IOMAP=all
cp /etc/hosts /tmp/start-hosts
echo "127.0.0.1 updates.example www.vendor.example www.vendor-updates.example api.example" >> /tmp/start-hosts
cd "$dir"
exec unshare -m sh -c 'mount --bind /tmp/start-hosts /etc/hosts && exec "$@"' sh $x mono "$exe" "$@"
