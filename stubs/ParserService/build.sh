#!/usr/bin/env bash
# Builds the ParserService stand-in (libParserService.so) that 024 (ValvoTix.TraceParser.Net) imports.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$dir/out"
gcc -shared -fPIC -O2 -std=c11 -Wall -o "$dir/out/libParserService.so" "$dir/ParserService.c"
