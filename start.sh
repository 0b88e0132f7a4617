#!/usr/bin/env bash
# Builds, then starts Dorbefen.exe as Windows would, through the stand-in host (stubs/host.sh).
set -eu
cd "$(dirname "$0")"
./build.sh >/dev/null
. stubs/host.sh
trap 'kill ${XVFB_PID:-} 2>/dev/null || true' EXIT
mono stubs/HostStub/bin/Debug/net48/HostStub.exe Dorbefen/bin/Debug/net48/Dorbefen.exe "$@"
