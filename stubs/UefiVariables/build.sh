#!/usr/bin/env bash
# Builds the kernel32/advapi32 UEFI-variable stand-in (see uefivariables.c) into out/. .NET on Linux
# looks up DllImport("kernel32.dll") / ("advapi32.dll") as lib<name>.so, so the one library gets both names.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$here/out"
gcc -shared -fPIC -O2 -Wall -o "$here/out/libkernel32.dll.so" "$here/uefivariables.c"
ln -sf libkernel32.dll.so "$here/out/libadvapi32.dll.so"
