#!/usr/bin/env bash
# Starts the content backend stand-in, waits until it answers, runs the Android host in this terminal,
# and stops the backend when the host ends. Arguments go to the host (e.g. --data DIR).
set -e
cd "$(dirname "$0")/../.."
dotnet build stubs/ContentBackend/ContentBackend.csproj -v:q -clp:ErrorsOnly -nologo
dotnet build examples/AndroidHost/AndroidHost.csproj -v:q -clp:ErrorsOnly -nologo
dotnet stubs/ContentBackend/bin/Debug/net10.0/ContentBackend.dll >/dev/null 2>&1 &
backend=$!
trap 'kill $backend 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5071) 2>/dev/null; do kill -0 $backend || exit 1; sleep 0.3; done
dotnet examples/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
