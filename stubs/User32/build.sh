#!/usr/bin/env bash
# Builds the user32 stand-in (see user32.c) into out/. Mono looks up DllImport("user32"),
# ("user32.dll") and ("User32") as lib<name>.so on LD_LIBRARY_PATH, so the library gets both
# spellings and no dllmap is needed. Needs the X11 and XScreenSaver headers (libx11-dev, libxss-dev).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/out"
gcc -shared -fPIC -O2 -Wall -o "$here/out/libuser32.so" "$here/user32.c" -lX11 -lXss -ldl -lpthread
ln -sf libuser32.so "$here/out/libUser32.so"
