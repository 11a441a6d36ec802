#!/bin/bash
# Stands in for the product's XMPP server: starts the Prosody of stubs/xmpp in the background
# unless it already runs, waits until port 5222 answers and makes the test accounts. The XMPP user is the
# base32 (lower case, unpadded) of the Tormera user name: testuser -> orsxg5dvonsxe, testuser2 -> orsxg5dvonsxemq,
# both with password testpass. The stand-in servers publish under their own account standins (password standins).
# Data, pid and log go to $IXROVEX_XMPP_DIR (default /tmp/ixrovex-xmpp).
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export IXROVEX_XMPP_STUBS="$here"
export IXROVEX_XMPP_DIR="${IXROVEX_XMPP_DIR:-/tmp/ixrovex-xmpp}"
cfg="$here/prosody.cfg.lua"
mkdir -p "$IXROVEX_XMPP_DIR/data" "$IXROVEX_XMPP_DIR/certs"

port_open()
{
    (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null
}

pid="$(cat "$IXROVEX_XMPP_DIR/prosody.pid" 2>/dev/null || true)"
if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
    echo "prosody already runs (pid $pid)"
elif port_open; then
    echo "port 5222 already answers; not starting another server"
else
    prosody --config "$cfg" -D
fi

for i in $(seq 1 100); do
    port_open && break
    sleep 0.1
done
if ! port_open; then
    echo "prosody did not open port 5222; see $IXROVEX_XMPP_DIR/prosody.log" >&2
    exit 1
fi

for user in orsxg5dvonsxe orsxg5dvonsxemq; do
    prosodyctl --config "$cfg" register "$user" localhost testpass
done
prosodyctl --config "$cfg" register standins localhost standins
echo "prosody ready on 127.0.0.1:5222 (data in $IXROVEX_XMPP_DIR)"
