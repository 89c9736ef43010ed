#!/usr/bin/env bash
# Builds fix_hosts and runs it on drivers\etc\hosts files in scratch folders; as root.
root=$(cd "$(dirname "$0")/.." && pwd) f='drivers\etc\hosts'
stub=$root/stubs/hosts tmp=$(mktemp -d) && trap 'rm -rf "$tmp"' EXIT && chmod 755 "$tmp"
dotnet build "$root/src" -o "$tmp/bin" -nologo -v q >"$tmp/log" || { grep error "$tmp/log" | sort -u; exit 1; }
printf %s "$(grep -v dalratra "$stub")" >"$tmp/fixed.hosts"
echo '127.0.0.1 localhost' >"$tmp/clean.hosts"
mended='[ "$out" = hosts修复完成。 ] && cmp -s "$d/$f" "$tmp/fixed.hosts"'
failed='[[ $out == hosts修复失败，信息：?* ]] && cmp -s "$d/$f" "$stub"'
pass=0 fail=0 nobody='setpriv --reuid=nobody --regid=nogroup --clear-groups'
# Runs a command with its working folder mounted read-only.
rofs() { unshare -m sh -c 'mount --bind -o ro . . && cd "$PWD" && exec "$@"' sh "$@"; }
# run NAME [HOSTS OWNER MODE [RUNNER]]: runs the program in folder $d; $out is its first line.
run() {
  d=$tmp/$1 && mkdir -m 755 "$d"
  [ -z "$2" ] || { cp "$2" "$d/$f" && chown "$3" "$d/$f" && chmod "$4" "$d/$f"; }
  out=$(cd "$d" && $5 dotnet "$tmp/bin/fix_hosts.dll" </dev/null | head -n 1 | tr -d '\r')
}
ok() { if eval "$1"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL ${d##*/}: $out"; fi; }
run stub "$stub" root 644
ok "$mended"
run clean "$tmp/clean.hosts" root 644
ok '[ "$out" = hosts没有屏蔽dalratra，无需修复。 ] && cmp -s "$d/$f" "$tmp/clean.hosts"'
run missing
ok '[ "$out" = hosts文件不存在。 ]'
run readonly "$stub" nobody 444 "$nobody"
ok "$mended"' && [ "$(stat -c %a "$d/$f")" = 444 ]'
run denied "$stub" root 444 "$nobody"
ok "$failed"
run rofs "$stub" root 644 rofs
ok "$failed"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
