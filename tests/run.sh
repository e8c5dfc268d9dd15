#!/bin/bash
# Serves a copy of the site with tests/probe.ashx and tests/users.sql, and checks each job with curl.
cd "$(dirname "$0")/.."; site=$(mktemp -d); pass=0 fail=0
cp -r Global.asax Web.config bin App_Browsers App_Data tests/probe.ashx "$site"
sed -i 's/"se"/"en"/' "$site"/Web.config
./start.sh "$site" tests/users.sql 2>/dev/null & trap 'kill $!; rm -r "$site"' EXIT
U=127.0.0.1:8080/probe.ashx
for i in {1..60}; do curl -sf -o /dev/null $U && break; sleep 1; done
check() { if [ "$2" = "$3" ]; then ((pass++)); else ((fail++)); echo "FAIL $1: '$2', not '$3'"; fi; }
login() { curl -s -c - "$U?login=$1&roles=$2" | awk '/AUTH/{print $6"="$7}'; }
check "language cookie" "$(curl -s -b DuoSTATIONLangID=fi $U)" "fi||False"
check "language setting" "$(curl -s $U)" "en||False"
check "plain login" "$(curl -s -b "$(login ann)" $U)" "en|ann|False"
check "group login" "$(curl -s -b "$(login 'sales%5Cbob')" $U)" "en|bob|False"
check "wrong group" "$(curl -s -b "$(login 'hr%5Cbob')" $U)" "en||False"
check "unknown login" "$(curl -s -b "$(login zed)" $U)" "en||False"
t=$(login ann a,b)
check "roles" "$(curl -s -b "$t" "$U?role=a") $(curl -s -b "$t" "$U?role=b") $(curl -s -b "$t" "$U?role=c")" "en|ann|True en|ann|True en|ann|False"
go() { curl -s -o /dev/null -w '%{http_code} %{redirect_url}' -A "$1" -b "$2" "$U?x=1"; }
A="Mozilla/5.0 (Linux; Android 14; Pixel 8) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/131.0 Mobile Safari/537.36"
check "android, no cookie" "$(go "$A" x=1)" "302 http://download.example/android"
check "android, app" "$(go "$A" OpenLinkInApp=true)" "302 app://open/probe.ashx?x=1"
check "android, site" "$(go "$A" OpenLinkInApp=false)" "200 "
check "desktop" "$(go "Mozilla/5.0 (X11; Linux x86_64) Chrome/131.0" OpenLinkInApp=true)" "200 "
echo "$pass passed, $fail failed"; ((fail == 0))
