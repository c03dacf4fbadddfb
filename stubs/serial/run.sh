#!/usr/bin/env bash
# Runs the given command with stubs/serial/ptyserial.c preloaded, so that a SerialPort opens on a
# pseudo-terminal and takes parity and stop bits there. Builds the library with cc when missing
# or older than its source.
#   stubs/serial/run.sh dotnet test ModbusSolution.slnx
set -eu
here=$(cd "$(dirname "$0")" && pwd)
lib="$here/libptyserial.so"
if [ ! -f "$lib" ] || [ "$here/ptyserial.c" -nt "$lib" ]; then
    cc -shared -fPIC -O2 -o "$lib" "$here/ptyserial.c" -ldl
fi
export LD_PRELOAD="$lib${LD_PRELOAD:+:$LD_PRELOAD}"
exec "$@"
