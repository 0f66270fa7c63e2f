#!/bin/sh
# Builds the docunet-ndk.so stand-in into the folder given as first argument (default: this folder).
set -e
OUT="${1:-$(dirname "$0")}"
mkdir -p "$OUT"
gcc -shared -fPIC -O2 -Wall -o "$OUT/docunet-ndk.so" "$(dirname "$0")/docunet-ndk.c" -lsqlite3
