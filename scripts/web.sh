#!/bin/bash
# Starts the web console (014) as IIS would serve it: Debian's nginx-light in front of
# mono-fastcgi-server4, on 127.0.0.1 and a free port (or PORT=...), printed when ready.
#
#   scripts/web.sh [INSTALL_DIR]
#
# Builds the console, lays out INSTALL_DIR (default run/install) with scripts/install.sh when it holds
# no install yet, else refreshes its web root (INSTALL_DIR/interface) from the build. The engine helper's
# stand-in (wmlh) answers from WMLH_STATE (default INSTALL_DIR/wmlh-state). The data service (DBCore in
# stubs/DBCoreHost) runs beside it when it is built. Ctrl+C stops all three.
set -e
source "$(dirname "${BASH_SOURCE[0]}")/env.sh"
INSTALL="$(realpath -m "${1:-$ROOT/run/install}")"
GUI_ROOT="$ROOT/LANDETRO.WebMonitor.GUI/src"
DBCORE_HOST="$ROOT/stubs/DBCoreHost/bin/Debug/DBCoreHost.exe"

dotnet build "$ROOT/LANDETRO.WebMonitor.GUI/LANDETRO.WebMonitor.GUI.csproj" -nologo -v q -clp:NoSummary
[ -f "$ROOT/stubs/DBCoreHost/DBCoreHost.csproj" ] && dotnet build "$ROOT/stubs/DBCoreHost/DBCoreHost.csproj" -nologo -v q -clp:NoSummary
if [ -f "$INSTALL/interface/App_Data/configuration.db" ]; then
  tar -C "$GUI_ROOT" --exclude='*.cs' --exclude=./obj -cf - . | tar -C "$INSTALL/interface" -xf -
else
  bash "$ROOT/scripts/install.sh" "$INSTALL" >/dev/null
fi
# As the installer would: the install's path, and the licence/evaluation reminders switched on.
csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\LANDETRO\\WebMonitor\");
  key.SetValue(\"Path\", @\"$INSTALL/\"); key.SetValue(\"StatusNotifications\", 1);" >/dev/null

export WMLH_STATE="${WMLH_STATE:-$INSTALL/wmlh-state}"
mkdir -p "$WMLH_STATE"
RUN="$ROOT/run/web"
mkdir -p "$RUN/logs" "$RUN/temp"
free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
PORT="${PORT:-$(free_port)}"
FASTCGI_PORT="$(free_port)"

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/logs/error.log;
events { worker_connections 64; }
http {
    access_log $RUN/logs/access.log;
    client_body_temp_path $RUN/temp/body;
    fastcgi_temp_path $RUN/temp/fastcgi;
    proxy_temp_path $RUN/temp/proxy;
    uwsgi_temp_path $RUN/temp/uwsgi;
    scgi_temp_path $RUN/temp/scgi;
    client_max_body_size 50m;
    # Bodies stay in memory: nginx's workers (nobody when started as root) may not enter a private checkout.
    client_body_buffer_size 50m;
    server {
        listen 127.0.0.1:$PORT;
        root $INSTALL/interface;
        location = / { return 302 /Default.htm; }
        # Every request goes to ASP.NET: Mono (MONO_IOMAP=all) finds files whatever the case of the link.
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF

PIDS=()
stop() {
  exec 3>&- 2>/dev/null || true   # end of input stops the data service
  for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
}
trap stop EXIT
trap 'exit 0' INT TERM

if [ -f "$DBCORE_HOST" ]; then
  exec 3> >(exec mono "$DBCORE_HOST" > "$RUN/logs/dbcore.log" 2>&1)
fi
fastcgi-mono-server4 --applications="/:$INSTALL/interface" --socket="tcp:127.0.0.1:$FASTCGI_PORT" \
  --logfile="$RUN/logs/fastcgi.log" --loglevels=Standard > "$RUN/logs/fastcgi.out" 2>&1 3>&- &
PIDS+=($!)
for i in $(seq 100); do (exec 5<>"/dev/tcp/127.0.0.1/$FASTCGI_PORT") 2>/dev/null && break; sleep 0.2; done
nginx -p "$RUN" -c "$RUN/nginx.conf" -g "daemon off;" 3>&- &
PIDS+=($!)
echo "LANDETRO WebMonitor console: http://127.0.0.1:$PORT/  (Ctrl+C stops it)"
wait
