#!/usr/bin/env bash
# The start: runs the game's server stand-in (unless one already answers on port 8888) and the
# example together; typed lines go to the example. An argument names another first scene.
cd "$(dirname "$0")/.."
dotnet build Game.slnx -v q -nologo >/dev/null || exit 1
if ! (exec 3<>/dev/tcp/127.0.0.1/8888) 2>/dev/null; then
    dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll >/tmp/game-server.log 2>&1 &
    server=$!
    trap 'kill $server' EXIT
    sleep 1
fi
dotnet example/bin/Debug/net10.0/Example.dll "$@"
