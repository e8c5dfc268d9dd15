#!/bin/bash
# Serves the site in the web root $1 (default: this folder) on http://127.0.0.1:8080, with the
# SQL Server stand-in loaded from its App_Data/Users.sql and any further SQL scripts named.
cd "$(dirname "$0")"; root=$(realpath "${1:-.}"); shift
trap 'kill $(jobs -p)' EXIT
python3 stubs/sqlserver.py "$root"/App_Data/Users.sql "$@" &
fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:9000 &
nginx -p "$root" -c "$PWD"/nginx.conf -g 'daemon off;' &
wait
