#!/usr/bin/env bash
# Builds every project and runs the tests under Mono; ends with "N passed, N failed".
# Each test class runs in a process of its own: the engine keeps one scene in static state, as
# Unity's player does, so every class starts from a clean program.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Program.sln -nologo -v q -clp:ErrorsOnly
runner="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
dll=tests/Program.Tests/bin/Debug/netstandard2.1/Program.Tests.dll
log=$(mktemp)
# The name-service stand-in (stubs/Mail/hosts.c) loads at the mail tests' start; it answers only names a test lists in STANDIN_HOSTS.
hosts="$PWD/stubs/Mail/bin/Debug/netstandard2.1/libhosts.so"
rc=0
for class in $(grep -ohE '^public (sealed )?class [A-Za-z0-9_]+Tests\b' tests/Program.Tests/*.cs | awk '{print $NF}' | sort); do
  LD_PRELOAD="$([ "$class" = MailTests ] && echo "$hosts")" mono "$runner" "$dll" -noshadow -class "$class" 2>&1 | tee -a "$log" || rc=1
done
read -r total errors failed skipped <<<"$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" |
  awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6; s+=$8} END {print t+0, e+0, f+0, s+0}')"
[ "$total" -gt 0 ] || rc=1
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
exit $rc
