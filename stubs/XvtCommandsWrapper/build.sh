#!/usr/bin/env bash
# Builds the XvtCommandsWrapper device stand-in into out/ (libXvtCommandsWrapper.so) beside runConnectApp.sh.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$dir/out"
gcc -shared -fPIC -O2 -Wall -o "$dir/out/libXvtCommandsWrapper.so" "$dir/XvtCommandsWrapper.c"
cp "$dir/runConnectApp.sh" "$dir/out/runConnectApp.sh"
chmod +x "$dir/out/runConnectApp.sh"
