#!/bin/bash
# Starts the SQL Server stand-in in a throw-away folder: a PostgreSQL cluster with the seed
# (one database per instance), a Kerberos realm standing in for the Windows sign-in with a ticket
# for the current session, and the TDS server (stubs/SqlServer/bin/SqlServer.dll, built by
# dotnet build). It prints the environment the programs need:  eval "$(bash stubs/SqlServer/start.sh)"
# and stubs/SqlServer/stop.sh "$SQLSERVER_STANDIN" ends it all.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d /tmp/sqlserver-standin.XXXXXX)
chmod 755 "$dir"
pgport=${PGPORT_STANDIN:-5439}
kdcport=${KDCPORT_STANDIN:-8788}
realm=GARRANIX.TEST

# PostgreSQL, on a socket in the folder only.
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$dir"
as_postgres "$pgbin/initdb" -D "$dir/pg" -A trust -U postgres >/dev/null
as_postgres "$pgbin/pg_ctl" -D "$dir/pg" -l "$dir/pg.log" -o "-k $dir -p $pgport -c listen_addresses=''" -w start >/dev/null
for instance in mssqlserver aca; do
    as_postgres "$pgbin/createdb" -h "$dir" -p "$pgport" -U postgres "$instance"
    as_postgres psql -q -h "$dir" -p "$pgport" -U postgres -d "$instance" -v ON_ERROR_STOP=1 \
        -v aca=$([ $instance = aca ] && echo true || echo false) -v host="$(hostname)" -f "$here/seed.sql" >/dev/null
done

# Kerberos: the realm, the SQL Server service principals the client asks for, a user and its ticket.
export KRB5_CONFIG="$dir/krb5.conf" KRB5_KDC_PROFILE="$dir/kdc.conf"
cat > "$KRB5_CONFIG" <<CONF
[libdefaults]
    default_realm = $realm
    default_ccache_name = FILE:$dir/ccache
    dns_lookup_realm = false
    dns_lookup_kdc = false
    rdns = false
    dns_canonicalize_hostname = false
[realms]
    $realm = {
        kdc = 127.0.0.1:$kdcport
    }
[domain_realm]
    localhost = $realm
CONF
cat > "$KRB5_KDC_PROFILE" <<CONF
[kdcdefaults]
    kdc_ports = $kdcport
    kdc_tcp_ports = $kdcport
[realms]
    $realm = {
        database_name = $dir/principal
        key_stash_file = $dir/stash
        acl_file = $dir/kadm5.acl
    }
CONF
kdb5_util create -s -r "$realm" -P "$(head -c 16 /dev/urandom | base64)" >/dev/null 2>&1
password=$(head -c 16 /dev/urandom | base64)
kadmin.local -q "addprinc -pw $password $(id -un)" >/dev/null 2>&1
for spn in MSSQLSvc/localhost MSSQLSvc/localhost:aca; do
    kadmin.local -q "addprinc -randkey $spn" >/dev/null 2>&1
done
krb5kdc -P "$dir/kdc.pid"
echo "$password" | kinit "$(id -un)" >/dev/null

# The TDS server.
nohup dotnet "$here/bin/SqlServer.dll" --pg "Host=$dir;Port=$pgport;Username=postgres" --aca-port 14330 > "$dir/tds.log" 2>&1 &
echo $! > "$dir/tds.pid"
for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break
    sleep 0.2
done
echo "export KRB5_CONFIG='$KRB5_CONFIG' SQLSERVER_STANDIN='$dir'"
