#!/bin/bash
# Update-server stand-in (issue 11): serves, from this folder on 127.0.0.1, what the game's update
# jobs fetch: version.txt, MD5.txt, nya.exe, help*.txt, about*.txt (archive/ for `nya archive`).
# version.txt (a version above the build's), nya.exe (the built exe) and MD5.txt (made by the
# program's own `MD5` argument) are written here at each start; help*/about* are kept files.
#
# usage:  bash stubs/update-server/start.sh [PORT] [path/to/猫娘.exe]
#         (PORT defaults to 8765, the exe to the newest bin/*/net48/猫娘.exe of the repo)
# point a game at it, in the game's working folder:
#         mkdir -p 猫娘的小本本/config && echo http://127.0.0.1:PORT > 猫娘的小本本/config/update_server.dat
# Stop it with Ctrl-C (or kill its pid): then the game's jobs print their failure messages again.
set -e
PORT=${1:-8765}
HERE=$(cd "$(dirname "$0")" && pwd)
EXE=${2:-$(ls -t "$HERE"/../../bin/*/net48/猫娘.exe 2>/dev/null | head -1)}
[ -f "$EXE" ] || { echo "no built 猫娘.exe (build first or give its path)" >&2; exit 1; }

# The program itself writes MD5.txt of ./猫娘.exe and prints its version (-v), in a scratch folder.
T=$(mktemp -d)
cp "$EXE" "$T/猫娘.exe"
VER=$(cd "$T" && mono 猫娘.exe MD5 -v 2>/dev/null | grep -o '[0-9]\+\.[0-9]\+\.[0-9]\+' | head -1)
[ -s "$T/MD5.txt" ] && [ -n "$VER" ] || { echo "could not get MD5/version from $EXE" >&2; exit 1; }
cp "$T/猫娘.exe" "$HERE/nya.exe"
cp "$T/MD5.txt" "$HERE/MD5.txt"
rm -rf "$T"
# one above the build's: bump the third part
echo "$VER" | awk -F. '{ printf "%d.%d.%d\n", $1, $2, $3 + 1 }' > "$HERE/version.txt"
mkdir -p "$HERE/archive"

echo "update-server stand-in: version $(cat "$HERE/version.txt") on http://127.0.0.1:$PORT/"
cd "$HERE"
exec python3 -m http.server --bind 127.0.0.1 "$PORT"
