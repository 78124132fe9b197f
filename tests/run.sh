#!/usr/bin/env bash
# The README's test command: builds Unshared.exe and the stand-ins, then runs the real program
# under mono, each case in a fresh folder with its own HOME, MONO_REGISTRY_PATH and WMI_SHARES,
# and checks what the run left.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
cc -shared -fPIC -o "$root/stubs/libwinapi.so" "$root/stubs/winapi.c" || exit 1
dotnet build "$root/src/Unshared.csproj" -nologo -v q || exit 1
exe=$root/src/bin/Debug/net48/Unshared.exe
log='C:\Program Files\RENROLIA\RENROLIA For Excel\RenroLia\Log.txt'
entry='{49E019E6-1CA4-4C78-8038-273484A15CBC}'
catalogs=software/microsoft/office/16.0/wef/trustedcatalogs
passed=0 failed=0
trap 'rm -rf "${dirs[@]}"' EXIT
dirs=()

# A fresh folder for one case, with HKEY_USERS holding, under the SID of this run's user, the
# add-in's entry (a value and a subkey) and one other catalog. Mono keeps keys as lower-case folders.
fresh() {
  dir=$(mktemp -d) && dirs+=("$dir")
  mkdir -p "$dir/home" "$dir/shares"
  users=$dir/reg/Users/s-1-22-1-$(id -u)/$catalogs
  mkdir -p "$users/${entry,,}/sub" "$users/{other}"
  echo '<values><value name="Url" type="string">\\host\RenroLia</value></values>' > "$users/${entry,,}/values.xml"
}
run() {
  (cd "$dir" && HOME=$dir/home MONO_REGISTRY_PATH=$dir/reg WMI_SHARES=$dir/shares LD_LIBRARY_PATH=$root/stubs \
    mono "$exe") > "$dir/out" 2>&1
  status=$?
}
check() {
  local name=$1; shift
  if "$@"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $name"; cat "$dir/out"; fi
}

# Job 1: the add-in's share is removed and another share stays.
fresh
echo 'C:\Program Files\RENROLIA\RENROLIA For Excel\RenroLia' > "$dir/shares/RenroLia"
echo 'C:\Other' > "$dir/shares/Other"
run
check "job 1: the add-in's share is removed" [ ! -e "$dir/shares/RenroLia" ]
check "job 1: another share stays" [ -f "$dir/shares/Other" ]

# Job 2, with the add-in's share absent: that is reported as already unshared and the run goes
# on; the entry goes from the console user's hive, though this process's own HKEY_CURRENT_USER has no
# Office key, another catalog stays, and Log.txt names it with the user's SID, also when the user is
# root, whose token's default owner is the Administrators group.
fresh; run
check "share absent: exits 0" [ "$status" = 0 ]
check "share absent: reported as already unshared" grep -q "^Directory already Unshared" "$dir/out"
check "job 2, after the share step failed: the entry is deleted" [ ! -e "$users/${entry,,}" ]
check "job 2: another catalog stays" [ -d "$users/{other}" ]
check "job 2: Log.txt names the deleted path" \
  [ "$(cat "$dir/$log")" = "S-1-22-1-$(id -u)\\Software\\Microsoft\\Office\\16.0\\WEF\\TrustedCatalogs\\$entry" ]

# A console user with no Software\Microsoft\Office\16.0: the run still ends well.
fresh; rm -rf "$dir/reg/Users"; run
check "no Office key: exits 0" [ "$status" = 0 ]

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
