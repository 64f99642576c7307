#!/usr/bin/env bash
# Builds the wlanapi stand-in (see wlanapi.c) into out/. .NET on Linux looks up
# DllImport("wlanapi.dll") / ("Wlanapi.dll") as lib<name>.so, so the library gets both names.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/out"
gcc -shared -fPIC -O2 -Wall -o "$here/out/libwlanapi.dll.so" "$here/wlanapi.c" -lpthread
ln -sf libwlanapi.dll.so "$here/out/libWlanapi.dll.so"
