#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb, then prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build GaldaVan.slnx -nologo -v:q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# The registry that the tests write lives under $HOME/.mono; NetLogParser's "..\AppConfig.xml" needs MONO_IOMAP.
export HOME="$(mktemp -d)" MONO_IOMAP=all
status=0
xvfb-run -a mono "$runner" tests/bin/GaldaVan.Tests.dll -noshadow -parallel none | tee "$HOME/out.txt" || status=$?
summary=$(grep -E 'Total: [0-9]+' "$HOME/out.txt" | tail -n 1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
exit $status
