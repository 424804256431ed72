#!/usr/bin/env bash
# Stand-in for the AVR's serial line (a device): a socat pty pair. The program's end is at
# PORT, a name Mono's SerialPort lists; the AVR's end is at AVR_END, where a test or a person
# reads what the program wrote and writes what the AVR answers. Mono opens a pty only with
# ptyioctl.c beside this file preloaded. Runs in the foreground until killed.
# Usage: avr-serial.sh [PORT] [AVR_END]   (defaults /dev/ttyUSB0 and /tmp/avr)
exec socat pty,raw,echo=0,link="${1:-/dev/ttyUSB0}" pty,raw,echo=0,link="${2:-/tmp/avr}"
