#!/usr/bin/env bash
# Starts the game-server stand-in and the player; the player runs until the game quits, or for
# the number of seconds given (e.g. ./start.sh 30).
set -euo pipefail
cd "$(dirname "$0")"
PORT="${MAYHEM_PORT:-18080}"
dotnet build Game.sln -v q -nologo > /dev/null
dotnet stubs/MayhemServer/bin/Debug/net10.0/MayhemServer.dll "$PORT" > PersistentData.server.log 2>&1 &
SERVER=$!
trap 'kill $SERVER 2> /dev/null' EXIT
until (echo > "/dev/tcp/127.0.0.1/$PORT") 2> /dev/null; do sleep 0.2; done
export MAYHEM_SERVER_URL="http://127.0.0.1:$PORT/kwyjibo/"
export UNITY_URL_MAP="https://catalog.example/=http://127.0.0.1:$PORT/;https://assets.example/=http://127.0.0.1:$PORT/"
dotnet player/bin/Debug/net10.0/Player.dll "$@"
