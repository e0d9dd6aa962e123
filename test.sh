#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in on a fresh data folder, runs all tests under
# Xvfb and stops the stand-in again.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/SqlServer -nologo -v q
data=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$data" > "$data/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 100); do
    (echo > /dev/tcp/127.0.0.1/1433) 2> /dev/null && break
    sleep 0.2
done
kill -0 $server || { cat "$data/server.log"; exit 1; }
xvfb-run -a dotnet test tests/PDF2SQL.Tests
