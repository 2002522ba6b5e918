# Environment for every program, host and test of this repository under Mono (sourced).
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$ROOT/run/registry}"
mkdir -p "$MONO_REGISTRY_PATH"
# FirebirdClient's embedded mode loads a library named fbembed: point it at Debian's libfbclient.
FBCLIENT="$(ldconfig -p 2>/dev/null | awk '/libfbclient\.so\.2 /{print $NF; exit}')"
if [ -n "$FBCLIENT" ]; then
  mkdir -p "$ROOT/run/lib"
  ln -sf "$FBCLIENT" "$ROOT/run/lib/libfbembed.so"
  export LD_LIBRARY_PATH="$ROOT/run/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
fi
# Embedded Firebird in its default ServerMode (Super) lets one process at a time open a database;
# a Firebird root of the run with ServerMode = SuperClassic lets several processes (data service,
# web console, upgrade tool, tests) share the history DB.
FBROOT="$(dirname "$(realpath "${FBCLIENT:-/nonexistent}")")/firebird/3.0"
if [ -n "$FBCLIENT" ] && [ -d "$FBROOT" ]; then
  mkdir -p "$ROOT/run/firebird"
  for f in "$FBROOT"/*; do [ "${f##*/}" = firebird.conf ] || ln -sfn "$f" "$ROOT/run/firebird/"; done
  echo "ServerMode = SuperClassic" > "$ROOT/run/firebird/firebird.conf"
  export FIREBIRD="$ROOT/run/firebird"
  # Lock files of the run's own (not the system's /tmp/firebird), so that a Firebird process of
  # another checkout (e.g. a CI copy) cannot hold up this one's.
  export FIREBIRD_LOCK="${FIREBIRD_LOCK:-$ROOT/run/firebird-lock}"
  mkdir -p "$FIREBIRD_LOCK"
fi
