#!/usr/bin/env bash
# Starts on this machine all that TMDatabasePCLib needs in place of Microsoft SQL Server:
# a local Kerberos KDC with a ticket (for "Integrated Security=True"), a local PostgreSQL 15,
# and the SQL Server stand-in of stubs/SqlServer on port 1433. Safe to run again.
set -euo pipefail

HERE="$(cd "$(dirname "$0")" && pwd)"
STATE=/var/lib/tmdb-standin            # everything outside the checkout
REALM=TMDB.TEST
KDC_PORT=8888
PG_PORT=5433
PG_SOCKET=/var/run/postgresql
PGBIN=/usr/lib/postgresql/15/bin

log() { echo "start.sh: $*"; }

# --- packages -------------------------------------------------------------------------------
need=()
command -v krb5kdc >/dev/null 2>&1 || need+=(krb5-kdc)
command -v kadmin.local >/dev/null 2>&1 || need+=(krb5-admin-server)
command -v kinit >/dev/null 2>&1 || need+=(krb5-user)
[ -x "$PGBIN/postgres" ] || need+=(postgresql postgresql-contrib)
if [ ${#need[@]} -gt 0 ]; then
    log "installing ${need[*]}"
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi
mkdir -p "$STATE/data" "$STATE/krb5kdc"

# --- Kerberos ---------------------------------------------------------------------------------
cat > /etc/krb5.conf <<CONF
[libdefaults]
    default_realm = $REALM
    dns_canonicalize_hostname = false
    rdns = false
    dns_lookup_kdc = false
    dns_lookup_realm = false
    udp_preference_limit = 1

[realms]
    $REALM = {
        kdc = 127.0.0.1:$KDC_PORT
        admin_server = 127.0.0.1:8749
    }

[domain_realm]
    localhost = $REALM
    .localhost = $REALM
CONF
mkdir -p /etc/krb5kdc
cat > /etc/krb5kdc/kdc.conf <<CONF
[kdcdefaults]
    kdc_ports = $KDC_PORT
    kdc_tcp_ports = $KDC_PORT

[realms]
    $REALM = {
        database_name = $STATE/krb5kdc/principal
        key_stash_file = $STATE/krb5kdc/stash
        acl_file = $STATE/krb5kdc/kadm5.acl
        max_life = 24h 0m 0s
        max_renewable_life = 7d 0h 0m 0s
    }
CONF
touch "$STATE/krb5kdc/kadm5.acl"
if [ ! -f "$STATE/krb5kdc/principal" ]; then
    log "creating the Kerberos realm $REALM"
    kdb5_util create -s -r "$REALM" -P "$(head -c 24 /dev/urandom | base64)" >/dev/null
    for p in MSSQLSvc/localhost:1433 MSSQLSvc/localhost tmdbadmin; do
        kadmin.local -q "addprinc -randkey $p@$REALM" >/dev/null
    done
    kadmin.local -q "ktadd -k $STATE/krb5kdc/client.keytab tmdbadmin@$REALM" >/dev/null
fi
for i in $(seq 1 50); do
    if ! pgrep -x krb5kdc >/dev/null; then
        log "starting the KDC"
        krb5kdc
    fi
    kinit -k -t "$STATE/krb5kdc/client.keytab" "tmdbadmin@$REALM" 2>/dev/null && break
    sleep 0.2
done
klist -s || { log "no Kerberos ticket"; exit 1; }

# --- PostgreSQL -------------------------------------------------------------------------------
mkdir -p "$PG_SOCKET" && chown postgres:postgres "$PG_SOCKET"
if [ ! -f "$STATE/pgdata/PG_VERSION" ]; then
    log "initialising PostgreSQL in $STATE/pgdata"
    mkdir -p "$STATE/pgdata" && chown postgres:postgres "$STATE/pgdata"
    su postgres -c "$PGBIN/initdb -D $STATE/pgdata -A trust -U postgres" >/dev/null
fi
chown postgres:postgres "$STATE/data"
if ! su postgres -c "$PGBIN/pg_ctl -D $STATE/pgdata status" >/dev/null 2>&1; then
    log "starting PostgreSQL on port $PG_PORT"
    su postgres -c "$PGBIN/pg_ctl -D $STATE/pgdata -l $STATE/pgdata/server.log -w \
        -o '-p $PG_PORT -k $PG_SOCKET -c listen_addresses=localhost' start" >/dev/null
fi

# --- the SQL Server stand-in ------------------------------------------------------------------
log "building the SQL Server stand-in"
dotnet build "$HERE/SqlServer" -c Release -o "$STATE/bin" -v q -nologo >/dev/null
old="$(cat "$STATE/sqlserver.pid" 2>/dev/null || true)"
if [ -n "$old" ] && grep -qs SqlServer.dll "/proc/$old/cmdline"; then
    kill "$old"
    while kill -0 "$old" 2>/dev/null; do sleep 0.1; done
fi
nohup dotnet "$STATE/bin/SqlServer.dll" --pg "Host=$PG_SOCKET;Port=$PG_PORT;Username=postgres" \
    --data "$STATE/data" --pgbin "$PGBIN" > "$STATE/sqlserver.log" 2>&1 &
echo $! > "$STATE/sqlserver.pid"
for i in $(seq 1 150); do
    if (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
        log "SQL Server stand-in listens on port 1433"
        exit 0
    fi
    kill -0 "$(cat "$STATE/sqlserver.pid")" 2>/dev/null || break
    sleep 0.2
done
log "the stand-in did not start; see $STATE/sqlserver.log"
cat "$STATE/sqlserver.log"
exit 1
