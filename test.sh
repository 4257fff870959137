#!/usr/bin/env bash
# Builds the whole suite and runs every test under Mono, on a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/ZaldeZo.Tests -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
# The configuration file and caches go to a fresh data folder, and the program files folder is
# read from the environment variable the library asks for. Mono keeps the registry under HOME.
export XDG_DATA_HOME="$(mktemp -d)"
export IqoqKNfjjagn="$XDG_DATA_HOME"
export ELSALOR_SHELL_STATE="$XDG_DATA_HOME/shell"
export MONO_REGISTRY_PATH="$XDG_DATA_HOME/registry"
# The tests run as a program of their own, one class after another (the dialogs run message loops
# of their own), from the build folder, where Mono finds the shell stand-in beside the library.
HOME="$XDG_DATA_HOME" timeout 1200 xvfb-run -a mono tests/ZaldeZo.Tests/bin/Debug/net48/ZaldeZo.Tests.exe \
  "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/ZaldeZo.Tests/bin/Debug/net48/ZaldeZo.Tests.exe \
  -parallel none -noshadow -appdomains denied "$@" | tee "$XDG_DATA_HOME/tests.log" || status=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' "$XDG_DATA_HOME/tests.log" |
  while read -r total errors failed; do echo "$((total - errors - failed)) passed, $((errors + failed)) failed"; done
exit "${status:-0}"
