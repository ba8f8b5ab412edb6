#!/bin/bash
# Starts the provider stand-in (server.py) on 127.0.0.1:3128 and waits until it listens.
# It makes a local CA and a certificate for the provider hosts with openssl and imports the CA
# into Mono's trust store with `cert-sync --user`. `start.sh stop` stops it.
set -e
state="${PROVIDERS_STATE:-/tmp/security-providers}"
mkdir -p "$state"
if [ "$1" = "stop" ]; then
    [ -f "$state/pid" ] && kill "$(cat "$state/pid")" 2>/dev/null || true
    rm -f "$state/pid"
    exit 0
fi
hosts="api.twitter.com www.google.com www.googleapis.com www-opensocial.googleusercontent.com
 api.login.yahoo.com query.yahooapis.com api.linkedin.com www.linkedin.com api.dropbox.com www.dropbox.com
 www.plurk.com graph.facebook.com www.facebook.com oauth.live.com apis.live.net gdata.youtube.com
 api.flickr.com www.flickr.com"
if [ ! -f "$state/server.pem" ]; then
    san=$(for h in $hosts; do printf 'DNS:%s,' "$h"; done)
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Security test CA $(date +%s%N)" \
        -keyout "$state/ca.key" -out "$state/ca.pem" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=providers" -keyout "$state/server.key" -out "$state/server.csr" 2>/dev/null
    printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' "${san%,}" > "$state/ext.cnf"
    openssl x509 -req -in "$state/server.csr" -CA "$state/ca.pem" -CAkey "$state/ca.key" -CAcreateserial \
        -days 3650 -extfile "$state/ext.cnf" -out "$state/server.pem" 2>/dev/null
fi
cert-sync --user "$state/ca.pem" >/dev/null
"$0" stop
python3 "$(dirname "$0")/server.py" "$state" >> "$state/server.log" 2>&1 &
echo $! > "$state/pid"
for i in $(seq 50); do
    python3 -c "import socket; socket.create_connection(('127.0.0.1', 3128), 1)" 2>/dev/null && exit 0
    sleep 0.2
done
echo "provider stand-in did not start; see $state/server.log" >&2
exit 1
