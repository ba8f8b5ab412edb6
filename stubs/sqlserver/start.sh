#!/bin/bash
# Starts the SQL Server stand-in (server.py) on 127.0.0.1:1433 with 006's schema and waits until it
# listens. `start.sh stop` stops it.
set -e
state="${SQLSERVER_STATE:-/tmp/security-sqlserver}"
mkdir -p "$state"
if [ "$1" = "stop" ]; then
    [ -f "$state/pid" ] && kill "$(cat "$state/pid")" 2>/dev/null || true
    rm -f "$state/pid"
    exit 0
fi
bash "$0" stop
here="$(cd "$(dirname "$0")" && pwd)"
python3 "$here/server.py" "$here/../../006_EasyOAuthWebUtility/sql/OAuthSessionStates.sql" >> "$state/server.log" 2>&1 &
echo $! > "$state/pid"
for i in $(seq 50); do
    python3 -c "import socket; socket.create_connection(('127.0.0.1', 1433), 1)" 2>/dev/null && exit 0
    sleep 0.2
done
echo "SQL Server stand-in did not start; see $state/server.log" >&2
exit 1
