#!/bin/sh
# Builds the program, the stand-ins and the tests, runs the tests under Mono and prints
# "N passed, N failed".
cd "$(dirname "$0")/.."
dotnet build tests/CommunityBackend.Tests.csproj -nologo -v q || exit 1
OUT=tests/bin/Debug/net48

mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe "$OUT/CommunityBackend.Tests.dll" -parallel none -noshadow | tee .test-output.txt
line=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' .test-output.txt | tail -1)
rm -f .test-output.txt
total=$(echo "$line" | sed 's/Total: \([0-9]*\).*/\1/')
errors=$(echo "$line" | sed 's/.*Errors: \([0-9]*\).*/\1/')
failed=$(echo "$line" | sed 's/.*Failed: \([0-9]*\).*/\1/')
[ -n "$total" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - errors - failed)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ]
