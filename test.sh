#!/usr/bin/env bash
# Builds Setup.exe and runs it under mono the way a user does, checking exit codes and files.
cd "$(dirname "$0")"
dotnet build -nologo -v q >/dev/null || { echo "build failed"; exit 1; }
exe=$PWD/bin/Debug/net48/Setup.exe t=$(mktemp -d) pass=0 fail=0
unset XDG_DATA_HOME XDG_CONFIG_HOME
check() { if "${@:2}"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }

# --qa-test
mono "$exe" --qa-test "$t/new"; check "new folder: exit 0" [ $? = 0 ]
check "new folder: placeholder unpacked" test -f "$t/new/TeltaNor.exe"
mkdir "$t/old"; mono "$exe" --qa-test "$t/old"; check "existing folder: exit 1" [ $? = 1 ]
check "existing folder: nothing written" [ -z "$(ls -A "$t/old")" ]
# "../d2/x" from folder d climbs out into the sibling d2, which shares d's prefix.
python3 -c "import zipfile, sys; zipfile.ZipFile(sys.argv[1], 'w').writestr('../d2/x', 'x')" "$t/evil.zip"
mcs -out:"$t/evil.exe" -resource:"$t/evil.zip",payload.zip -r:System.Windows.Forms -r:System.IO.Compression \
  -r:System.IO.Compression.FileSystem -r:Microsoft.CSharp src/Setup.cs >/dev/null
mono "$t/evil.exe" --qa-test "$t/d"; check "climbing entry: exit 1" [ $? = 1 ]
check "climbing entry: nothing written outside" [ ! -e "$t/d2" ]

# --install-qa
export HOME=$t/home
app="$HOME/.local/share/RD Soft/rd-france"
mono "$exe" --install-qa; check "install: exit 0" [ $? = 0 ]
check "install: placeholder in the app folder" test -f "$app/QA-app/TeltaNor.exe"
check "install: shortcut names the executable" grep -qxF "$app/QA-app/TeltaNor.exe" "$HOME/Desktop/RD France GOLD (QA).lnk"
touch "$app/QA-app/first"; mono "$exe" --install-qa; check "reinstall: exit 0" [ $? = 0 ]
check "reinstall: app folder replaced" [ ! -e "$app/QA-app/first" ]
check "reinstall: no old copy left" [ -z "$(ls -d "$app"/QA-backup-* 2>/dev/null)" ]
rm -r "$HOME/Desktop"; touch "$HOME/Desktop" "$app/QA-app/second"
mono "$exe" --install-qa; check "no desktop: exit 1" [ $? = 1 ]
check "no desktop: copy before rolled back" test -e "$app/QA-app/second"

rm -rf "$t"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
