#!/bin/bash
# Builds Updater360 and the Loader360 stand-in, then runs the updater under Mono in fresh installs.
set -u
cd "$(dirname "$0")/.."
dotnet build src/Updater360.csproj -c Release -nologo -v q || exit 1
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
gcc -o "$tmp/Loader360.exe" stubs/Loader360.c || exit 1
passed=0 failed=0
check() { # $1: name; the rest: a command that succeeds when the case holds
  if "${@:2}"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
lay_out() { # $1: folder; $2, $3: yes to put a Loader in the install, in its update folder
  mkdir -p "$1/update"
  cp src/bin/Release/net48/Updater360.exe* "$1/update/"
  echo old > "$1/data.txt"
  echo new > "$1/update/data.txt"
  [ "$2" = yes ] && cp "$tmp/Loader360.exe" "$1/"
  [ "$3" = yes ] && cp "$tmp/Loader360.exe" "$1/update/" && echo >> "$1/update/Loader360.exe"
  cp -r "$1" "$1.before"
}
update() { # $1: folder; runs its updater from $2 within it (update/ when not given), output in $1.out
  MONO_IOMAP=all timeout 60 mono "$1/${2-update/}Updater360.exe" > "$1.out" 2>&1
}
started() { # $1: folder; prints the pid of the Loader that its updater started
  sed -n 's/^Loader360 started (pid \([0-9]*\)).*/\1/p' "$1.out"
}

a=$tmp/a
lay_out "$a" yes yes
"$a/Loader360.exe" > "$tmp/old.log" &
old=$!
for i in {1..50}; do grep -q started "$tmp/old.log" && break; sleep 0.1; done
update "$a"
kill $old 2>/dev/null; wait $old; stopped=$?
new=$(started "$a")
check update eval '[ $stopped = 137 ] && grep -q started "$tmp/old.log" && [ -n "$new" ] &&
  [ "$(readlink /proc/$new/exe)" = "$a/Loader360.exe" ] && cmp -s "/proc/$new/exe" "$a.before/update/Loader360.exe" &&
  [ "$(cat "$a/data.txt")" = new ] && [ "$(ls "$a/update")" = "$(ls "$a.before/update" | grep Updater360)" ]'
[ -n "$new" ] && kill $new

b=$tmp/b
lay_out "$b" no yes
update "$b"
check "no installed Loader" eval 'grep -qx "Unable to find the existing Loader." "$b.out" && diff -r "$b" "$b.before"'

c=$tmp/c
lay_out "$c" yes no
update "$c"
check "no updated Loader" eval 'grep -q "^Unable to find the updated Loader (.*Loader360.exe).$" "$c.out" && diff -r "$c" "$c.before"'

d=$tmp/d
lay_out "$d" yes no
cp "$d/update/Updater360.exe"* "$d/"
update "$d" ""
new=$(started "$d")
check "no update folder" eval '[ -n "$new" ] && cmp -s "$d/Loader360.exe" "$d.before/Loader360.exe" && [ "$(cat "$d/data.txt")" = old ]'
[ -n "$new" ] && kill $new

echo "$passed passed, $failed failed"
[ $failed = 0 ]
