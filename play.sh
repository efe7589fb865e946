#!/usr/bin/env bash
# Starts a game client (host/), first starting the stub server (stubs/Server) when none answers
# on the port of GAME_SERVER. Arguments go to the host: a scene name starts that scene.
set -e
cd "$(dirname "$0")"
dotnet build host/Host.csproj -nologo -v q >/dev/null
dotnet build stubs/Server/Server.csproj -nologo -v q >/dev/null
server="${GAME_SERVER:-http://127.0.0.1:7070/}"
port=$(echo "$server" | sed -E 's#^[a-z]+://[^:/]+:?([0-9]*).*#\1#')
port=${port:-80}
if ! (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  nohup dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > server.log 2>&1 &
  for i in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
fi
exec dotnet host/bin/Debug/net10.0/Host.dll "$@"
