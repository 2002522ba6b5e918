# Environment for every program, host and test of this repository under Mono (sourced).
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$ROOT/run/registry}"
mkdir -p "$MONO_REGISTRY_PATH"
