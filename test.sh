#!/usr/bin/env bash
# Builds the library, the stand-ins, the tests and the example, then runs all tests under Mono and Xvfb.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
dotnet build example/Example.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# C.UTF-8: the invariant culture, and UTF-8 as Encoding.Default, the same encoding Mono marshals strings in
# (IniUtil decodes the name lists libkernel32.so returns with Encoding.Default; under plain C it is ASCII).
export MONO_IOMAP=all LANG=C.UTF-8 LC_ALL=C.UTF-8
set +e
xvfb-run -a mono "$runner" tests/bin/Debug/net48/LORDEVEL.PublicFunc.Tests.dll -parallel none -noshadow -xml tests/bin/results.xml "$@" | tee tests/bin/results.txt
rc=${PIPESTATUS[0]}
set -e
# The summary line in the plain form 'N passed, N failed'.
sed -n 's/.*<assembly [^>]*total="\([0-9]*\)" passed="\([0-9]*\)" failed="\([0-9]*\)" skipped="\([0-9]*\)".*/\2 passed, \3 failed, \4 skipped/p' tests/bin/results.xml || true
exit $rc
