#!/bin/bash
# Builds the solution and runs every test project under Mono.
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
dotnet build Security.slnx -nologo -v q
# One test project at a time: several of them start a data service on the one IPC port, serve the
# engine's fixed pipe name or share a Firebird lock folder. A hung test host is ended after 15 minutes.
dotnet test Security.slnx --no-build -nologo -m:1 --blame-hang-timeout 15m --blame-hang-dump-type none "$@"
