#!/usr/bin/env bash
# Builds FlickrWall and starts it (./run.sh start) or runs all its tests (./run.sh test), with the
# photo-service stand-in served on loopback and the Windows host stand-ins made ready.
set -euo pipefail
cd "$(dirname "$0")"
port=${FLICKR_STANDIN_PORT:-8087}
export FLICKR_STANDIN=http://127.0.0.1:$port/

# Windows host stand-ins: the two registry keys every Windows desktop has (Mono keeps HKCU as one
# folder a key), and user32's SystemParametersInfo built where Mono looks for user32.dll.
registry=~/.mono/registry/CurrentUser
mkdir -p "$registry/software/microsoft/windows/currentversion/run" "$registry/control panel/desktop"
user32=${TMPDIR:-/tmp}/flickrwall-user32
mkdir -p "$user32"
gcc -shared -fPIC -o "$user32/libuser32.dll.so" stubs/user32/user32.c
export LD_LIBRARY_PATH=$user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

python3 -m http.server "$port" --bind 127.0.0.1 --directory stubs/flickr >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do
    curl -sf -o /dev/null "${FLICKR_STANDIN}catalog.xml" && break
    sleep 0.2
done

case "${1:-start}" in
    test)
        if [ -n "${DISPLAY:-}" ]; then
            dotnet test tests
        else
            xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests
        fi ;;
    start)
        dotnet build src
        mono src/bin/Debug/net48/FlickrWall.exe ;;
    *)
        echo "usage: $0 [start|test]" >&2; exit 2 ;;
esac
