#!/usr/bin/env bash
# Builds the whole suite and runs every test under Mono, on a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ZaldeZo.Tests -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
# The configuration file and caches go to a fresh data folder, and the program files folder is
# read from the environment variable the library asks for.
export XDG_DATA_HOME="$(mktemp -d)"
export IqoqKNfjjagn="$XDG_DATA_HOME"
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/ZaldeZo.Tests/bin/Debug/net48/ZaldeZo.Tests.dll "$@"
