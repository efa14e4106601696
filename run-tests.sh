#!/bin/bash
# Installs what a new Debian machine lacks (Mono, its WinForms, Xvfb, xdotool; NuGet restore), builds the game and the
# tests, runs the tests under mono (inside Xvfb) and prints "N passed, N failed". Exits non-zero when a test fails.
set -o pipefail
cd "$(dirname "$0")"
need=""
for p in mono-runtime mono-devel libmono-system-windows-forms4.0-cil xvfb xauth xdotool fonts-wqy-microhei; do
  dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  export DEBIAN_FRONTEND=noninteractive
  (apt-get update -qq && apt-get install -y -qq $need) >/dev/null || { echo "apt-get install failed:$need"; exit 1; }
fi
dotnet build tests/猫娘.Tests -nologo -v q -c Release || exit 1
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
out=$(mktemp)
(cd tests/猫娘.Tests/bin/Release/net48 && xvfb-run -a -s "-screen 0 1024x768x24" \
   mono "$runner/xunit.console.exe" 猫娘.Tests.dll -parallel none -noshadow) 2>&1 | tee "$out"
line=$(grep -E "Total: [0-9]+" "$out" | tail -1)
rm -f "$out"
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -z "$line" ] && { echo "0 passed, 1 failed"; exit 1; }
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
