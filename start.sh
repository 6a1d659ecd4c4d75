#!/usr/bin/env bash
# Starts the programs on 127.0.0.1: the stand-in services, then the sites (nginx in front of
# fastcgi-mono-server4). `bash start.sh stop` stops them. Logs and pid files go to $LANSAREN_RUN.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=${LANSAREN_RUN:-/tmp/lansaren-run}
export MONO_IOMAP=all

stop() {
  for pidfile in "$run"/*.pid; do
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
  done
}

wait_port() {
  for _ in $(seq 1 120); do
    (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "nothing answers on port $1; see $run" >&2
  return 1
}

stop
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run"
[ -f stubs/WorldModelerServices/bin/Debug/net48/WorldModelerServicesStandIn.exe ] || dotnet build Lansaren.sln

nohup mono stubs/WorldModelerServices/bin/Debug/net48/WorldModelerServicesStandIn.exe > "$run/services.log" 2>&1 &
echo $! > "$run/services.pid"
wait_port 8092
