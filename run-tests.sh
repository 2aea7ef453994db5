#!/usr/bin/env bash
# The test command: installs what is missing (Debian packages; NuGet packages come with the build),
# builds the solution, starts the stand-ins (stubs/start.sh) and Xvfb, and runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for need in mono:mono-complete krb5kdc:krb5-kdc kadmin.local:krb5-admin-server kinit:krb5-user Xvfb:xvfb xdotool:xdotool; do
    command -v "${need%%:*}" > /dev/null || missing="$missing ${need#*:}"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
dotnet build Backend.slnx
. stubs/start.sh
# A display that answers is used as it is; else Xvfb starts on a free display number
# (a socket left behind by an ended server does not count).
if ! xdotool getdisplaygeometry > /dev/null 2>&1; then
    rm -f run/display
    Xvfb -displayfd 3 -screen 0 1024x768x24 3> run/display > /dev/null 2>&1 &
    for i in $(seq 50); do [ -s run/display ] && break; sleep 0.2; done
    export DISPLAY=":$(cat run/display)"
fi
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll | tee run/tests.log || status=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' run/tests.log | while read total errors failed; do
    echo "tests: $((total - errors - failed)) passed, $((errors + failed)) failed"
done
exit $status
