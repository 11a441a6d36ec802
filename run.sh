#!/usr/bin/env bash
# Run: Prosody, the stand-in servers, then the host stand-in (a line of standard input is a radio tab command,
# see README; close standard input or press Ctrl+C to stop).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build IxroVex.sln -v q -nologo
bash stubs/xmpp/start.sh
mono stubs/Servers/bin/Debug/net48/StandInServers.exe 8089 &
servers=$!
trap 'kill $servers' EXIT
sleep 1
mono stubs/Host/bin/Debug/net48/IxroVexHost.exe "$@"
