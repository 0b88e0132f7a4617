#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, with the stand-in host (stubs/host.sh).
set -eu
cd "$(dirname "$0")"
./build.sh
. stubs/host.sh
trap 'kill ${XVFB_PID:-} 2>/dev/null || true' EXIT
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
mono "$runner" tests/Dorbefen.Tests/bin/Debug/net48/Dorbefen.Tests.dll -parallel none | tee /dev/stderr |
	sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' |
	{ read -r total errors failed skipped && echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
exit "${PIPESTATUS[0]}"
