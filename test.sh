#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, with the stand-in host (stubs/host.sh).
set -eu
cd "$(dirname "$0")"
./build.sh
. stubs/host.sh
trap 'kill ${XVFB_PID:-} 2>/dev/null || true' EXIT
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
log=$(mktemp)
mono "$runner" tests/Dorbefen.Tests/bin/Debug/net48/Dorbefen.Tests.dll -parallel none 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
# The runner's summary, also as a plain "N passed, N failed" line of its own.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
	{ read -r total errors failed skipped && printf '\n%s passed, %s failed, %s skipped\n' "$((total - errors - failed - skipped))" "$((errors + failed))" "$skipped"; }
rm -f "$log"
exit "$status"
