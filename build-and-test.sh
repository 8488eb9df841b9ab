#!/usr/bin/env bash
# Builds the whole solution (net48) and runs the xunit tests under Mono.
set -e
cd "$(dirname "$0")"
dotnet build DSA.slnx -c Debug
PACKAGES=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
mono "$PACKAGES/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Tests.dll -parallel none -noshadow
