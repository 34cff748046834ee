#!/usr/bin/env bash
# Starts the backend stand-in on 127.0.0.1 and the app on the phone stand-in pointed at it.
set -euo pipefail
cd "$(dirname "$0")"
port="${LORNEZA_PORT:-5080}"
demo=""
if [ "${1:-}" = "--demo" ]; then demo="--demo"; shift; fi
dotnet build stubs/Server -v q -nologo -clp:ErrorsOnly
dotnet build example -v q -nologo -clp:ErrorsOnly
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" $demo &
server=$!
trap 'kill $server 2>/dev/null' EXIT
export LORNEZA_API_URL="http://127.0.0.1:$port" LORNEZA_CHAT_API_URL="http://127.0.0.1:$port" LORNEZA_NEARBY_URL="http://127.0.0.1:$port"
sleep 2
dotnet example/bin/Debug/net10.0/lorneza-phone.dll "$@"
