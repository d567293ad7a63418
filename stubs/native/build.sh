#!/bin/sh
# Builds the native stand-ins (see the header of each .c file) into the folder $1; run by the
# target SytaFenNative in Directory.Build.targets. Each file is compiled under a temporary name
# and renamed into place, so projects building in parallel never see a half-written file.
set -e
src=$(dirname "$0")
out=$1
mkdir -p "$out"
build() { # build <output file> <C source>
  if [ ! -f "$out/$1" ] || [ -n "$(find "$src/$2" "$src/record.h" -newer "$out/$1")" ]; then
    gcc -shared -fPIC -O1 -Wall -Wl,-soname,"$1" -o "$out/$1.$$" "$src/$2" -ldl
    mv -f "$out/$1.$$" "$out/$1"
  fi
}
build libkernel32.so kernel32.c
build libuser32.so user32.c
build SytaFenPrefs.dll sytafenprefs.c
build SytaFen.dll sytafen.c
