#!/usr/bin/env bash
# Builds the stand-in's native libraries (stubs/bin) and every project.
set -eu
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libole32.so stubs/native/winhost.c
ln -sf libole32.so stubs/bin/libshell32.so
ln -sf libole32.so stubs/bin/libnetapi32.so
dotnet build Dorbefen.sln -nologo -v q
