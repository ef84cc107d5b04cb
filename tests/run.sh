#!/usr/bin/env bash
# Builds the program, starts the stand-in server (stubs/wotserver.py) on a free loopback port and
# runs the built program against it as a user would, one test per job.
set -u
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src" -c Release -nologo -v q || exit 1
BIN="$root/src/bin/Release/net10.0/wottinystats"
work=$(mktemp -d)
trap 'kill $stub 2>/dev/null; rm -rf "$work"' EXIT
cd "$work"

# The stand-in's own data plus 150 accounts named BulkNNNN, for the paged search.
python3 - "$root/stubs/data.json" > data.json <<'PY'
import json, sys
d = json.load(open(sys.argv[1], encoding="utf-8"))
d["accounts"] += [{"id": 900000 + i, "name": "Bulk%04d" % i, "vehicles": []} for i in range(1, 151)]
print(json.dumps(d, ensure_ascii=False))
PY
python3 "$root/stubs/wotserver.py" 0 data.json > stub.log 2>&1 &
stub=$!
for _ in $(seq 50); do grep -q listening stub.log && break; sleep 0.1; done
export http_proxy="http://$(sed -n 's/^listening on //p' stub.log)"

passed=0 failed=0 errors=""
run() { local l=${lang:-en_US.UTF-8}; LC_ALL=$l LANG=$l "$BIN" "$@" > out.txt 2>&1; rc=$?; }
content() { sed '1s/^\xEF\xBB\xBF//' "$1" | tr -d '\r'; }
check() { [ "$1" = "$2" ] || errors+="  $3: expected [$2], got [$1]"$'\n'; }
has() { grep -qF -- "$1" out.txt || errors+="  output lacks [$1]"$'\n'; }
test_case() {
    errors=""
    "$1"
    if [ -z "$errors" ]; then passed=$((passed + 1)); echo "PASS $1"
    else failed=$((failed + 1)); printf 'FAIL %s\n%s' "$1" "$errors"; fi
}

STATS=$'GarmeZa,MS-1,120,64\nGarmeZa,T-34,300,161\nZlobny_Tanker,Pz_IV,80,41'

test_help() {
    run -help
    check "$rc" 253 "exit code"
    has "Application command line syntax"
}

test_stats_run() {
    printf '42897-GarmeZa\nbad line\n99999-Nobody\n51234-Zlobny_Tanker\n' > names.txt
    run
    check "$rc" 0 "exit code"
    check "$(content result.csv)" "$STATS" "result.csv"
    has "Wrong WOT user info provided: bad line"
    has "Reason: ACCOUNT_NOT_FOUND: no account 99999"
    run -fnIn missing.txt
    check "$rc" 255 "missing -fnIn exit code"
    has "Can't open missing.txt"
}

test_stats_rules() {
    printf '#data.vehicles.name#|#data.name#\n' > tpl.txt
    run -template tpl.txt -fnOut tpl.csv
    check "$(content tpl.csv)" $'MS-1|GarmeZa\nT-34|GarmeZa\nPz_IV|Zlobny_Tanker' "-template"
    printf 't-34:Tridtsatchetverka\nno colon here\n' > names_tn.txt
    run -tnfn names_tn.txt -fnOut tnfn.csv
    check "$(content tnfn.csv)" "${STATS/T-34/Tridtsatchetverka}" "-tnfn"
    run -use_dltn -tndomain eu -fnOut eu.csv
    check "$(content eu.csv)" $'GarmeZa,MS-1,120,64\nGarmeZa,T-34 Soviet,300,161\nZlobny_Tanker,Panzer IV,80,41' "-use_dltn -tndomain eu"
    lang=ru_RU.UTF-8 run -fnOut ru.csv
    check "$(content ru.csv)" "${STATS//,/;}" "ru_RU separator"
    : > empty.txt
    run -template empty.txt -fnOut empty.csv
    check "$rc" 0 "zero-byte template exit code"
    check "$(content empty.csv)" "$STATS" "zero-byte template"
}

test_clan() {
    run -clanID 1000
    check "$rc" 0 "exit code"
    check "$(content clanNames.txt)" $'42897-GarmeZa\n51234-Zlobny_Tanker' "clanNames.txt"
    run -fnIn clanNames.txt -fnOut clan.csv
    check "$(content clan.csv)" "$STATS" "stats from clanNames.txt"
    run -clanID 5
    check "$rc" 251 "unknown clan exit code"
    has "Unable to load clan info"
}

test_search() {
    run -searchplayer zLoBn
    check "$rc" 0 "exit code"
    check "$(content searchUser.txt)" $'Zlobny_Tanker,51234,Стальные Волки,STW,1000\nzlobnyi_medved,70002,Iron Bears,IBR,2000' "searchUser.txt"
    run -searchplayer Lone -fnOut lone.txt
    check "$(content lone.txt)" "LoneWolf,60001,,," "player in no clan"
    run -searchplayer bulk -fnOut bulk.txt
    check "$(content bulk.txt | sort -u | grep -c '^Bulk[0-9]*,9[0-9]*,,,$')" 150 "matches across pages"
    has "Total  150 players found"
}

test_tank_names() {
    run -dltn
    check "$rc" 0 "exit code"
    check "$(content TankNames.txt)" $'ms-1:МС-1\nt-34:Т-34\npz_iv:Pz.Kpfw. IV\nm4_sherman:M4 Шерман' "TankNames.txt"
    rm TankNames.txt
    run -dltn -fnOut tanksEU.txt -tndomain EU
    check "$(content tanksEU.txt | grep t-34)" "t-34:T-34 Soviet" "-fnOut and -tndomain"
    check "$(ls TankNames.txt 2>/dev/null)" "" "TankNames.txt with -fnOut"
}

for t in test_help test_stats_run test_stats_rules test_clan test_search test_tank_names; do test_case "$t"; done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
