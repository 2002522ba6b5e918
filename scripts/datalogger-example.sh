#!/bin/bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1 and runs the DataLogger example
# (examples/DataLoggerExample): new BatchUpdate(server, user, pass, db, folder) on a folder of
# wmhistoryYYYYMMDD.db / wmactionYYYYMMDD.db day files.
# Arguments: FOLDER [PORT] (default port 14333; database "Reporting", login sa / the password
# in $SQLSERVER_PASSWORD or "Reporting1"). The stand-in keeps its databases in run/sqlserver.
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
FOLDER="$(readlink -f "${1:?day file folder}")"
PORT="${2:-14333}"
PASS="${SQLSERVER_PASSWORD:-Reporting1}"
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q >/dev/null
dotnet build examples/DataLoggerExample/DataLoggerExample.csproj -nologo -v q >/dev/null
mkdir -p run/sqlserver
mono stubs/SqlServer/bin/Debug/SqlServer.exe "$PORT" run/sqlserver "sa:$PASS" &
SERVER=$!
trap 'kill $SERVER' EXIT
sleep 1
mono examples/DataLoggerExample/bin/Debug/DataLoggerExample.exe "127.0.0.1,$PORT" sa "$PASS" Reporting "$FOLDER"
