#!/usr/bin/env bash
# Builds the ultrasonic microcontroller stand-in (ultrasonic_mcu.c) and the modem-line stand-in
# preloaded by the process that opens its pseudo-terminal (pty_modem_lines.c) into out/.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$dir/out"
gcc -O2 -Wall -o "$dir/out/ultrasonic-mcu" "$dir/ultrasonic_mcu.c"
gcc -O2 -Wall -shared -fPIC -o "$dir/out/libPtyModemLines.so" "$dir/pty_modem_lines.c" -ldl
