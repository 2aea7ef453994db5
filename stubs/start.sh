# Stand-ins for Windows integrated login and SQL Server (see README): source this file from the
# project root after the build, as ". stubs/start.sh". It sets up a Kerberos realm on loopback in
# run/krb5 (Debian's krb5-kdc; nothing in /etc is used), starts its KDC, gets a ticket for the user
# "backend", starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433 with its databases
# in run/sqldata, and exports the environment that the programs need. It can be sourced again.
BACKEND_RUN="${BACKEND_RUN:-$PWD/run}"
BACKEND_REALM=BACKEND.TEST
mkdir -p "$BACKEND_RUN/krb5" "$BACKEND_RUN/sqldata"
export KRB5_CONFIG="$BACKEND_RUN/krb5/krb5.conf"
export KRB5_KDC_PROFILE="$BACKEND_RUN/krb5/kdc.conf"
export KRB5CCNAME="FILE:$BACKEND_RUN/krb5/ccache"
export MONO_IOMAP=all
cat > "$KRB5_CONFIG" <<CONF
[libdefaults]
    default_realm = $BACKEND_REALM
    dns_canonicalize_hostname = false
    rdns = false
    dns_lookup_kdc = false
    dns_lookup_realm = false
[realms]
    $BACKEND_REALM = {
        kdc = 127.0.0.1:18888
    }
[domain_realm]
    localhost = $BACKEND_REALM
CONF
cat > "$KRB5_KDC_PROFILE" <<CONF
[kdcdefaults]
    kdc_ports = 18888
    kdc_tcp_ports = 18888
[realms]
    $BACKEND_REALM = {
        database_name = $BACKEND_RUN/krb5/principal
        key_stash_file = $BACKEND_RUN/krb5/stash
        acl_file = $BACKEND_RUN/krb5/kadm5.acl
    }
[logging]
    kdc = FILE:$BACKEND_RUN/krb5/kdc.log
CONF
if [ ! -f "$BACKEND_RUN/krb5/principal" ]; then
    kdb5_util create -s -r "$BACKEND_REALM" -P "$(head -c 16 /dev/urandom | base64)" > /dev/null
    for principal in MSSQLSvc/localhost MSSQLSvc/localhost:1433 backend; do
        kadmin.local -r "$BACKEND_REALM" -q "addprinc -randkey $principal" > /dev/null 2>&1
    done
    kadmin.local -r "$BACKEND_REALM" -q "ktadd -k $BACKEND_RUN/krb5/backend.keytab backend" > /dev/null
fi
if ! { [ -f "$BACKEND_RUN/krb5/kdc.pid" ] && kill -0 "$(cat "$BACKEND_RUN/krb5/kdc.pid")" 2> /dev/null; }; then
    krb5kdc -P "$BACKEND_RUN/krb5/kdc.pid"
fi
for i in $(seq 50); do kinit -k -t "$BACKEND_RUN/krb5/backend.keytab" backend 2> /dev/null && break; sleep 0.2; done
if ! (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null; then
    nohup dotnet "$PWD/stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll" "$BACKEND_RUN/sqldata" 1433 > "$BACKEND_RUN/sqlserver.log" 2>&1 &
    for i in $(seq 100); do (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null && break; sleep 0.2; done
fi
klist > /dev/null && (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null
