#!/usr/bin/env bash
# Starts the stand-in server (stubs/Server) and the stand-in device together; the device takes its
# commands from standard input (type them, or pipe a file) and the server stops when the device does.
#   DALVINOR_DEVICE_DIR   the device's folder (default: .device at the top of the repository)
#   DALVINOR_SERVER_URL   where the server listens and the device sends every request (default http://127.0.0.1:5080)
set -euo pipefail
cd "$(dirname "$0")/../.."
export DALVINOR_DEVICE_DIR="${DALVINOR_DEVICE_DIR:-$PWD/.device}"
export DALVINOR_SERVER_URL="${DALVINOR_SERVER_URL:-http://127.0.0.1:5080}"
mkdir -p "$DALVINOR_DEVICE_DIR"

dotnet build stubs/Server/Server.csproj -nologo -v q -clp:ErrorsOnly >&2
dotnet build stubs/Device/Device.csproj -nologo -v q -clp:ErrorsOnly >&2

DALVINOR_SERVER_DIR="$DALVINOR_DEVICE_DIR/server" DALVINOR_SERVER_DATA="$PWD/stubs/Server/server-data.json" dotnet run --no-build --project stubs/Server/Server.csproj > "$DALVINOR_DEVICE_DIR/server.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
hostport="${DALVINOR_SERVER_URL#*://}"; hostport="${hostport%%/*}"
for _ in $(seq 1 100); do
    (exec 3<>"/dev/tcp/${hostport%:*}/${hostport##*:}") 2>/dev/null && break
    sleep 0.2
done

dotnet run --no-build --project stubs/Device/Device.csproj
