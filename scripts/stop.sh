#!/usr/bin/env bash
# Stops what scripts/start.sh started.
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
if [ -f "$run/nginx.pid" ]; then
    nginx -c "$run/nginx.conf" -s stop 2>/dev/null || kill "$(cat "$run/nginx.pid")" 2>/dev/null
fi
for pidfile in "$run"/*.pid; do
    [ -f "$pidfile" ] || continue
    kill "$(cat "$pidfile")" 2>/dev/null
    rm -f "$pidfile"
done
exit 0
