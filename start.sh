#!/usr/bin/env bash
# Starts the launcher against the stand-in version server (stubs/version_server.py):
#   ./start.sh INSTALL_FOLDER [ARGS...]     (PORT=8765 by default; build first)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
folder=$1; shift
port=${PORT:-8765}
mkdir -p "$folder"
python3 "$here/stubs/version_server.py" "$port" "$here/stubs/release/release.json" "$here/stubs/release/files" &
server=$!
trap 'kill $server' EXIT
sleep 1
[ -f "$folder/svc_appsettings.json" ] || echo "{\"EndPoint\": \"http://127.0.0.1:$port\"}" > "$folder/svc_appsettings.json"
cd "$folder"
run=(mono "$here/src/CallaNor/bin/Release/net48/CallaNor.exe" "$@")
if [ -z "${DISPLAY:-}" ]; then run=(xvfb-run -a "${run[@]}"); fi
"${run[@]}" || true
