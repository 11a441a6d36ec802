#!/bin/bash
# Stands in for the product's XMPP server: stops the Prosody started by start.sh.
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export IXROVEX_XMPP_DIR="${IXROVEX_XMPP_DIR:-/tmp/ixrovex-xmpp}"
pidfile="$IXROVEX_XMPP_DIR/prosody.pid"
pid="$(cat "$pidfile" 2>/dev/null || true)"
if [ -z "$pid" ] || ! kill -0 "$pid" 2>/dev/null; then
    echo "prosody is not running"
    exit 0
fi
kill "$pid"
for i in $(seq 1 50); do
    kill -0 "$pid" 2>/dev/null || { echo "prosody stopped"; exit 0; }
    sleep 0.1
done
echo "prosody (pid $pid) did not stop" >&2
exit 1
