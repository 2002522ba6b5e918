#!/bin/bash
# Builds the solution and runs every test project under Mono.
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
dotnet build Security.slnx -nologo -v q
dotnet test Security.slnx --no-build -nologo "$@"
