#!/usr/bin/env bash
# Builds, starts the Niconico stand-in (stubs/NicoServer) on 127.0.0.1, points the plug-in at it and
# opens the example host. Run from the repository root; under xvfb-run -a where there is no display.
set -eu
port=${NICO_STANDIN_PORT:-8901}
dotnet build example/NicoVideo.Example.csproj -v q -nologo >&2
dotnet build stubs/NicoServer/NicoServer.csproj -v q -nologo >&2
mono stubs/NicoServer/bin/Debug/net48/NicoServer.exe "$port" "${NICO_STANDIN_DATA:-stubs/NicoServer/account.json}" &
server=$!
trap 'kill $server' EXIT
sleep 1
NICO_AUTH_BASE_URL=http://127.0.0.1:$port NICO_API_BASE_URL=http://127.0.0.1:$port mono example/bin/Debug/net48/NicoVideo.Example.exe
