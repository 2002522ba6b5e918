#!/bin/bash
# Starts the AutoUpdate example host (examples/AutoUpdateHost): one update cycle through AuCore.
# AuCore reads "<process exe>.plugins.xml"; under Mono the process's exe is the runtime, so the
# host runs through a copy of the runtime named AuHost.exe in run/autoupdate, beside its
# plugins.xml. Arguments: [working folder] [remote folder] (default run/autoupdate/work).
set -e
source "$(dirname "$0")/env.sh"
cd "$ROOT"
dotnet build examples/AutoUpdateHost/AutoUpdateHost.csproj -nologo -v q >/dev/null
OUT="$ROOT/examples/AutoUpdateHost/bin/Debug"
RUN="$ROOT/run/autoupdate"
mkdir -p "$RUN"
cp "$(readlink -f "$(command -v mono)")" "$RUN/AuHost.exe"
cp "$OUT/AuHost.exe.plugins.xml" "$RUN/"
exec "$RUN/AuHost.exe" "$OUT/AuHost.exe" "${1:-$RUN/work}" "${2:-$RUN/work/remote}"
