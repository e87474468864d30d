#!/usr/bin/env bash
# Builds the plug-in, the host stand-ins and the tests, then runs the tests under Mono and Xvfb.
set -eu
cd "$(dirname "$0")"
dotnet build Trace.sln -nologo -v quiet
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/Trace.Tests/bin/Debug/net48/Trace.Tests.dll -noshadow
