#!/bin/bash
# Stops the SQL Server stand-in that start.sh started in the folder given (SQLSERVER_STANDIN).
dir=${1:-$SQLSERVER_STANDIN}
kill "$(cat "$dir/tds.pid")" "$(cat "$dir/kdc.pid")" 2>/dev/null
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$pgbin/pg_ctl" -D "$dir/pg" -m fast stop >/dev/null; else "$pgbin/pg_ctl" -D "$dir/pg" -m fast stop >/dev/null; fi
rm -rf "$dir"
