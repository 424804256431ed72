#!/usr/bin/env bash
# Starts AVR Terminal here: the serial stand-in at /dev/ttyUSB0 (the AVR's end at /tmp/avr),
# the preload library that Mono needs (stubs/), and Xvfb where there is no display.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/preload.so stubs/ptyioctl.c stubs/fontfix.c -ldl
[ -e /dev/ttyUSB0 ] || { stubs/avr-serial.sh & sleep 1; }
dotnet build src/AVR_Terminal
export LD_PRELOAD=$PWD/stubs/preload.so
cd src/AVR_Terminal/bin/Debug/net48
[ -n "$DISPLAY" ] || set -- xvfb-run -a
exec "$@" mono AVR_Terminal.exe
