#!/bin/bash
# Serves an ASP.NET site folder on 127.0.0.1:PORT: fastcgi-mono-server4 (on PORT+1000) behind nginx,
# with MONO_IOMAP=all and the environment this script was started with (http_proxy reaches the
# provider stand-in). Its nginx configuration and logs go to /tmp/security-site-PORT.
#   bash site.sh SITE_FOLDER PORT     starts it and waits until it answers
#   bash site.sh stop PORT            stops both servers
set -e
if [ "$1" = "stop" ]; then
    state="/tmp/security-site-$2"
    [ -f "$state/nginx.pid" ] && kill "$(cat "$state/nginx.pid")" 2>/dev/null || true
    [ -f "$state/mono.pid" ] && kill "$(cat "$state/mono.pid")" 2>/dev/null || true
    rm -f "$state/nginx.pid" "$state/mono.pid"
    exit 0
fi
site="$(cd "$1" && pwd)" port="$2" fastcgi=$(($2 + 1000)) state="/tmp/security-site-$2"
bash "$0" stop "$port"
mkdir -p "$state"
cat > "$state/nginx.conf" <<CONF
worker_processes 1;
pid $state/nginx.pid;
error_log $state/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $state/nginx-access.log;
    client_body_temp_path $state/body;
    fastcgi_temp_path $state/fastcgi;
    proxy_temp_path $state/proxy;
    uwsgi_temp_path $state/uwsgi;
    scgi_temp_path $state/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fastcgi;
        }
    }
}
CONF
MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$site" --socket=tcp:127.0.0.1:$fastcgi >> "$state/mono.log" 2>&1 &
echo $! > "$state/mono.pid"
nginx -c "$state/nginx.conf"
for i in $(seq 100); do
    python3 -c "import socket; socket.create_connection(('127.0.0.1', $fastcgi), 1)" 2>/dev/null && exit 0
    sleep 0.2
done
echo "the site did not start; see $state" >&2
exit 1
