#!/bin/bash
# Builds everything and runs the tests under Mono on a virtual X display. The tests get a home
# folder of their own (photos, Mono's registry) and start the webmailer stand-in themselves.
set -e
cd "$(dirname "$0")"
./build.sh
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/*/tools/net48 | tail -1)
cd tests/mibeno.Tests/bin/Debug/net48
export HOME=$(mktemp -d) MONO_IOMAP=all LANG=en_US.UTF-8 MONO_BROWSER_ENGINE=webkit GSETTINGS_BACKEND=memory
set -o pipefail
timeout 1800 xvfb-run -a mono "$runner/xunit.console.exe" mibeno.Tests.dll -parallel none -noshadow | tee "$HOME/xunit.log"
# The plain closing line: N passed, N failed
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$HOME/xunit.log" | tail -1 |
    awk -F'[:,] *' '{ print "tests: " ($2 - $6 - $8) " passed, " ($4 + $6) " failed, " $8 " skipped" }'
