#!/usr/bin/env bash
# Build and test: starts the Prosody of stubs/xmpp unless it runs, then runs every test.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/xmpp/start.sh
dotnet test IxroVex.sln "$@"
